/*
 * Asks the user to choose English or Russian and applies that culture to the thread, its UI
 * culture and Resources. It then runs SetupForm with that culture name.
 */
using System.Windows.Forms;
using System.Threading;
using System.Globalization;

using _beltatraSetup.Properties;

namespace _beltatraSetup
{
	public static class ClassStart
	{
		public static void Start()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			MsgBox msgBox = new MsgBox("YES", "NO",
				"Do you speak English?",
				"YES - for English, NO - for Russian");

			CultureInfo currentCulture = new CultureInfo("ru-RU");

			// Any result other than OK, including closing the box, keeps ru-RU.
			if (msgBox.ShowDialog() == DialogResult.OK) // English
				currentCulture = new CultureInfo("en");

			Thread.CurrentThread.CurrentCulture = currentCulture;
			Thread.CurrentThread.CurrentUICulture =
				Resources.Culture =
				currentCulture;

			SetupForm setupForm = new SetupForm();
			setupForm.SetInstallerCulture(currentCulture.Name);
			Application.Run(setupForm);
		}
	}
}
