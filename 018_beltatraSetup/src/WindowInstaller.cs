/*
 * Connects the installer's abstract output hooks to a Windows Forms UI: messages appear in a
 * message box, while log lines and state changes are passed to the SetupForm given at
 * construction.
 */
using System;
using System.Windows.Forms;

namespace _beltatraSetup
{
    public class WindowInstaller : AInstaller
    {
        readonly SetupForm InstallationDialog;

        public WindowInstaller(SetupForm installation_dialog)
        {
            this.InstallationDialog = installation_dialog;
        }

        /// <summary>
        /// The message box caption is the application's product name.
        /// </summary>
        protected override void showMessage(string message)
        {
            MessageBox.Show(message, Application.ProductName);
        }

        protected override void logMessage(string message)
        {
            InstallationDialog.AddMsg(message);
        }

        protected override void setState(String message, bool state)
        {
            InstallationDialog.SetState(message, state);
        }
    }
}
