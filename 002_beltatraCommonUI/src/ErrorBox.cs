using System;
using System.Windows.Forms;
using obveza.Logs;
using obveza.Tools;
using beltatra.Common.UI.Properties;

namespace beltatra.Common.UI
{
    /// <summary>
    /// Shows an error (or a warning) to the user and, when asked, writes it to the journal.
    /// The caption is the action given, else ApplicationState.Name.
    /// </summary>
    public static class ErrorBox
    {
        public static void Show(Exception ex, bool log)
        {
            Show(ex, null, log);
        }

        public static void Show(Exception ex, string action, bool log)
        {
            ParseException(ex, out string fullMsg, out string whatToDo);
            Show(action, fullMsg, whatToDo, LogMsgTypes.Error, log);
        }

        public static void Show(string action, string text, LogMsgTypes type, bool log)
        {
            Show(action, text, null, type, log);
        }

        public static void Show(string action, string text, string whatToDo, LogMsgTypes type, bool log)
        {
            string caption = string.IsNullOrEmpty(action) ? ApplicationState.Name ?? beltatraRes.Title : action;
            if (log)
                ObvezaLog.Print(type, caption, text);
            MsgBox.Show(string.IsNullOrEmpty(whatToDo) ? text : text + "\n\n" + whatToDo, caption, MessageBoxButtons.OK,
                type == LogMsgTypes.Error ? MessageBoxIcon.Error : type == LogMsgTypes.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        /// <summary>
        /// fullMsg: the messages of the exception and its inner exceptions, one a line. The
        /// application's own exceptions speak to the user; any other is an unexpected fault, and
        /// whatToDo then tells the user to report it.
        /// </summary>
        public static void ParseException(Exception ex, out string fullMsg, out string whatToDo)
        {
            fullMsg = ex.Message;
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                fullMsg += Environment.NewLine + inner.Message;
            whatToDo = ex is ObvezaException || ex is ObvezaApplicationException ? string.Empty
                : string.Format(Resources.errorBoxWhatToDo, ex.GetType().Name);
        }
    }
}
