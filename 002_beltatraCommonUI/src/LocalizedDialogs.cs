using System.Windows.Forms;
using beltatra.Common.UI.Properties;

namespace beltatra.Common.UI
{
    public static class LocalizedSaveFileDialog
    {
        public static SaveFileDialog Create()
        {
            return new SaveFileDialog { Title = Resources.uiSave };
        }
    }

    /// <summary>
    /// The viewer's font dialog: it offers what the viewer keeps (family, size, bold and italic),
    /// no colour or effects.
    /// </summary>
    public class LocalizedFontDialog : FontDialog
    {
        public LocalizedFontDialog()
        {
            ShowEffects = false;
        }
    }
}
