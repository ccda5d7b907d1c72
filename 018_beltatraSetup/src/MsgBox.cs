using System.Drawing;
using System.Windows.Forms;

namespace _beltatraSetup
{
	/// <summary>
	/// A question with two buttons of the given captions: the first gives OK, the second Cancel.
	/// </summary>
	public class MsgBox : Form
	{
		public MsgBox(string okText, string cancelText, string text, string caption)
		{
			Text = caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = MaximizeBox = false;
			ClientSize = new Size(360, 100);
			Button ok = new Button { Text = okText, DialogResult = DialogResult.OK, Location = new Point(184, 64) };
			Button cancel = new Button { Text = cancelText, DialogResult = DialogResult.Cancel, Location = new Point(272, 64) };
			Controls.Add(new Label { Text = text, Location = new Point(12, 12), Size = new Size(336, 40) });
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
