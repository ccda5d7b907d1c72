/*
 * Builds a fixed-size dialog with one centred label, and the language choice comes back only as
 * which of its two buttons closed it.
 */
using System.Drawing;
using System.Windows.Forms;
using beltatra.Common.UI;
using beltatra.Properties;

namespace beltatra
{
    /// <summary>
    /// First-time configuration: the interface language. OK stands for English, Cancel for Russian.
    /// </summary>
    public class ChooseLanguageDialog : GradientDialog
    {
        public ChooseLanguageDialog()
        {
            Caption = Resource.chooseLanguageCaption;
            AssignAcceptButton = true;
            AssignCancelButton = true;
            // Literal texts, not resources, so each button reads in its own language.
            AcceptButtonText = "English";
            CancelButtonText = "Русский";
            ClientSize = new Size(360, 140);
            Controls.Add(new Label { Text = Resource.chooseLanguageText, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
