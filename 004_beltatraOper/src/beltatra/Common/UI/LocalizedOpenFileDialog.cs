using System.Windows.Forms;

namespace beltatra.Common.UI
{
    /// <summary>
    /// The open-file dialog of the operator's forms, titled in the interface language.
    /// </summary>
    public static class LocalizedOpenFileDialog
    {
        public static OpenFileDialog Create()
        {
            return new OpenFileDialog { Title = beltatra.Oper.Properties.Resources.operOpenFile, CheckFileExists = true };
        }
    }
}
