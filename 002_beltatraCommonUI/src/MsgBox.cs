/*
 * Shows a modal message dialog built on GradientDialog, reached through static Show overloads that
 * mirror MessageBox.Show and all funnel into ShowCore. The private constructor sets the text
 * first. SetupButtons then maps the requested button set onto the inherited accept and cancel
 * buttons plus an extra Yes button. SetIcon picks a system icon, centers the text and widens the
 * form, and SetDefaultButton focuses one button. The order matters: layout reads the auto-sized
 * label only after its text is set, and the default button depends on the button set stored by the
 * constructor.
 */
using System.Drawing;
using System.Windows.Forms;

using beltatra.Common.UI.ExtendedControls;
using beltatra.Common.UI.Properties;

namespace beltatra.Common.UI
{
    public class MsgBox : GradientDialog
    {
        /// <summary>
        /// Stored before SetupButtons and SetDefaultButton run, since both branch on it.
        /// </summary>
        readonly MessageBoxButtons _buttons;

        MsgBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, 
               MessageBoxDefaultButton defaultButton)
        {
            InitializeComponent();

            // A newly built form has no parent control, so this normally chooses screen centering;
            // the owner later given to ShowDialog sets Owner, not Parent.
            if (Parent == null) 
                StartPosition = FormStartPosition.CenterScreen;

            // Must come before SetIcon: msgBoxText is AutoSize, so its size after this assignment
            // drives the vertical centering and the window widening.
            msgBoxText.Text = text;
            Caption = caption;

            _buttons = buttons;

            SetupButtons();
            SetIcon(icon);
            SetDefaultButton(defaultButton);
        }

        /// <summary>
        /// An OK-only dialog puts its single button in the cancel slot, so focus goes there.
        /// Button2 also maps to the cancel slot. Any other value focuses the accept button.
        /// Yes/No/Cancel counts from the Yes button at the left: Yes, No (accept slot), Cancel.
        /// </summary>
        void SetDefaultButton(MessageBoxDefaultButton defaultButtonNumber)
        {
            GradientButton gb = btnOk;
            if (_buttons == MessageBoxButtons.OK || 
                defaultButtonNumber == MessageBoxDefaultButton.Button2) gb = btnCancel;
            if (_buttons == MessageBoxButtons.YesNoCancel)
                gb = defaultButtonNumber == MessageBoxDefaultButton.Button1 ? yesButton :
                     defaultButtonNumber == MessageBoxDefaultButton.Button2 ? btnOk : btnCancel;

            // Focus alone has no effect while the form is still hidden during construction;
            // setting ActiveControl records the choice so the button holds focus once the dialog
            // appears.
            gb.Focus();
            ActiveControl = gb;
        }
        void SetIcon(MessageBoxIcon icon)
        {
            // 61 places the text just right of the 48-pixel image label that starts at x 12 (12 +
            // 48 = 60); without an image the text moves to x 5.
            int imageLeft = 61;

            switch (icon)
            {
                case MessageBoxIcon.Information: /*information and asterisk*/
                    imageLabel.Image = (icon == MessageBoxIcon.Asterisk) ? 
                                              SystemIcons.Asterisk.ToBitmap() : 
                                              SystemIcons.Information.ToBitmap();
                    break;
                case MessageBoxIcon.Warning: /*warning and exclamation*/
                    imageLabel.Image = (icon == MessageBoxIcon.Exclamation) ? 
                                              SystemIcons.Warning.ToBitmap() : 
                                              SystemIcons.Exclamation.ToBitmap();
                    break;
                case MessageBoxIcon.Question: /*question*/
                    imageLabel.Image = SystemIcons.Question.ToBitmap();
                    break;
                case MessageBoxIcon.Error: /*error, stop and hand*/
                    imageLabel.Image = SystemIcons.Error.ToBitmap();
                    break;
                // Reached for MessageBoxIcon.None or an undefined value: the image label is hidden
                // and the text shifted left.
                default:
                    imageLabel.Visible = false;
                    imageLeft = 5;
                    break;
            }

            CalcLabelPosition(imageLeft);
            ResizeWindow();
        }

        void CalcLabelPosition(int xPosition)
        {
            // Centers the text on the whole form Height, including border and caption, not the
            // client area. Example: Height 200 and a 17-pixel label give offset 17 - 8 = 9 and a
            // top of 100 - 9 = 91; the subtraction rounds the half height up for odd label
            // heights.
            int space = Height / 2;
            int offset = msgBoxText.Height - msgBoxText.Height / 2;

            msgBoxText.Location = new Point(xPosition, space - offset);
        }
        void ResizeWindow()
        {
            // Keeps a 10-pixel margin right of the text, e.g. Left 61 and Width 400 need 471; a
            // form that is already wider is never shrunk.
            int maxWidth = msgBoxText.Left + msgBoxText.Width + 10;
            if (Width < maxWidth) Width = maxWidth;
        }
        void SetupButtons()
        {
            // Sets the caption from resources and the returned DialogResult for each slot. Values
            // with no case here, such as RetryCancel, keep the designer settings.
            switch (_buttons)
            {
                case MessageBoxButtons.YesNo:
                    AcceptButtonText = Resources.msgBoxYesButton;
                    CancelButtonText = Resources.msgBoxNoButton;
                    AcceptButton.DialogResult = DialogResult.Yes;
                    CancelButton.DialogResult = DialogResult.No;
                    break;
                case MessageBoxButtons.OKCancel:
                    AcceptButtonText = Resources.msgBoxOkButton;
                    CancelButtonText = Resources.msgBoxCancelButton;
                    AcceptButton.DialogResult = DialogResult.OK;
                    CancelButton.DialogResult = DialogResult.Cancel;
                    break;
                // Only the cancel slot shows and it returns OK, so Escape, which clicks the form's
                // cancel button, also yields OK.
                case MessageBoxButtons.OK:
                    CancelButtonText = Resources.msgBoxOkButton;
                    CancelButton.DialogResult = DialogResult.OK;
                    AcceptButtonVisible = false;
                    break;
                // The Yes button sits left of the other two (x 64 versus 166 and 266), giving Yes,
                // No, Cancel from left to right.
                case MessageBoxButtons.YesNoCancel:
                    yesButton.Visible = true;
                    yesButton.Text = Resources.msgBoxYesButton;
                    AcceptButtonText = Resources.msgBoxNoButton;
                    CancelButtonText = Resources.msgBoxCancelButton;
                    yesButton.DialogResult = DialogResult.Yes;
                    AcceptButton.DialogResult = DialogResult.No;
                    CancelButton.DialogResult = DialogResult.Cancel;
                    break;
            }
        }

        /// <summary>
        /// Each overload supplies the arguments it lacks as an empty caption, OK only, no icon and
        /// Button1; the overloads without an owner pass null.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text)
        {
            return ShowCore(owner, text, string.Empty, MessageBoxButtons.OK, 
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            return ShowCore(owner, text, caption, MessageBoxButtons.OK, 
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult Show(IWin32Window owner, string text, string caption, 
                                        MessageBoxButtons buttons)
        {
            return ShowCore(owner, text, caption, buttons, 
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult Show(IWin32Window owner, string text, string caption, 
                                        MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowCore(owner, text, caption, buttons, 
                            icon, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult Show(IWin32Window owner, string text, string caption, 
                                        MessageBoxButtons buttons, MessageBoxIcon icon,
                                        MessageBoxDefaultButton defaultButton)
        {
            return ShowCore(owner, text, caption, buttons, icon, defaultButton);
        }
        public static DialogResult Show(string text)
        {
            return ShowCore(null, text, string.Empty, MessageBoxButtons.OK, 
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult Show(string text, string caption)
        {
            return ShowCore(null, text, caption, MessageBoxButtons.OK, 
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return ShowCore(null, text, caption, buttons, 
                            MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult Show(string text, string caption, 
                                        MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowCore(null, text, caption, buttons, 
                            icon, MessageBoxDefaultButton.Button1);
        }
        public static DialogResult Show(string text, string caption, 
                                        MessageBoxButtons buttons, MessageBoxIcon icon, 
                                        MessageBoxDefaultButton defaultButton)
        {
            return ShowCore(null, text, caption, buttons, icon, defaultButton);
        }
        static DialogResult ShowCore(IWin32Window owner, string text, string caption, 
                                     MessageBoxButtons buttons, MessageBoxIcon icon, 
                                     MessageBoxDefaultButton defaultButton)
        {
            // ShowDialog does not dispose a modal form when it closes, so the using block releases
            // it once the result is returned.
            using (var msgBox = new MsgBox(text, caption, buttons, icon, defaultButton))
                return msgBox.ShowDialog(owner);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Reuses the panels and buttons inherited from GradientDialog and adds only the text
        /// label, the image label and the hidden Yes button; the form is TopMost, auto-sized and at
        /// least 265 by 165.
        /// </summary>
        private void InitializeComponent()
        {
            this.msgBoxText = new System.Windows.Forms.Label();
            this.imageLabel = new System.Windows.Forms.Label();
            this.yesButton = new beltatra.Common.UI.ExtendedControls.GradientButton();
            this.panelTop.SuspendLayout();
            this.panelBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            this.panelTop.Size = new System.Drawing.Size(366, 40);
            // 
            // panelBottom
            // 
            this.panelBottom.Controls.Add(this.yesButton);
            this.panelBottom.Location = new System.Drawing.Point(0, 125);
            this.panelBottom.Size = new System.Drawing.Size(366, 40);
            this.panelBottom.Controls.SetChildIndex(this.yesButton, 0);
            this.panelBottom.Controls.SetChildIndex(this.btnOk, 0);
            this.panelBottom.Controls.SetChildIndex(this.btnCancel, 0);
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(166, 4);
            this.btnOk.Text = "";
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(342, 4);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(266, 4);
            // 
            // msgBoxText
            // 
            this.msgBoxText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.msgBoxText.AutoSize = true;
            this.msgBoxText.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.msgBoxText.Location = new System.Drawing.Point(61, 75);
            this.msgBoxText.Name = "msgBoxText";
            this.msgBoxText.Size = new System.Drawing.Size(46, 17);
            this.msgBoxText.TabIndex = 102;
            this.msgBoxText.Text = "label1";
            this.msgBoxText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // imageLabel
            // 
            this.imageLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.imageLabel.Location = new System.Drawing.Point(12, 57);
            this.imageLabel.MaximumSize = new System.Drawing.Size(48, 48);
            this.imageLabel.Name = "imageLabel";
            this.imageLabel.Size = new System.Drawing.Size(48, 48);
            this.imageLabel.TabIndex = 103;
            this.imageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // yesButton
            // 
            this.yesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.yesButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.yesButton.Location = new System.Drawing.Point(64, 4);
            this.yesButton.Name = "yesButton";
            this.yesButton.Size = new System.Drawing.Size(96, 32);
            this.yesButton.TabIndex = 104;
            this.yesButton.UseVisualStyleBackColor = true;
            this.yesButton.Visible = false;
            // 
            // MsgBox
            // 
            this.AcceptButtonText = "";
            this.AcceptButtonVisible = true;
            this.AssignAcceptButton = true;
            this.AssignCancelButton = true;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(366, 165);
            this.Controls.Add(this.imageLabel);
            this.Controls.Add(this.msgBoxText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimumSize = new System.Drawing.Size(265, 165);
            this.Name = "MsgBox";
            this.TopMost = true;
            this.Controls.SetChildIndex(this.msgBoxText, 0);
            this.Controls.SetChildIndex(this.imageLabel, 0);
            this.Controls.SetChildIndex(this.panelBottom, 0);
            this.Controls.SetChildIndex(this.panelTop, 0);
            this.panelTop.ResumeLayout(false);
            this.panelBottom.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Auto-sized label whose measured size feeds CalcLabelPosition and ResizeWindow.
        /// </summary>
        private System.Windows.Forms.Label msgBoxText;
        private System.Windows.Forms.Label imageLabel;
        /// <summary>
        /// Hidden by default; only the YesNoCancel case shows it.
        /// </summary>
        private beltatra.Common.UI.ExtendedControls.GradientButton yesButton;
    }
}
