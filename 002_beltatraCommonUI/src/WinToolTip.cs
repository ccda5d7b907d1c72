/*
 * Shows one shared borderless, topmost window as a tooltip with a shadow, sized to its text and
 * placed below or above a screen point. SetOwner must run first: it creates the single instance
 * and hooks the owner form's activation events, and until then ShowTip, HideTip and MoveTip do
 * nothing. ShowTip and HideTip read the owner's tracked active state before showing or hiding,
 * then activate the owner again, so the owner keeps focus around the tip.
 */
namespace beltatra.Common.UI {
    using System.Windows.Forms;
    using System.Drawing;
    using System;

    internal class WinToolTip : Form {
        /// <summary>
        /// Single instance used by the static methods, created on the first SetOwner call that is
        /// given a form.
        /// </summary>
        private static WinToolTip _toolTip = null;
        private static Form _ownerForm = null;
        private static readonly StringFormat _toolTipFormat =
            new StringFormat() { Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center};
        private static readonly Brush _toolTipShadowBrush =
            new SolidBrush(Color.FromArgb(127, Color.Black));

        private readonly int _maxWidth;
        private string _text;

        /// <summary>
        /// Gap kept above the point when the tip goes above it, and below the point otherwise.
        /// </summary>
        private const int UPPER_MOUSE_CURSOR_PAD = 2;
        private const int LOWER_MOUSE_CURSOR_PAD = 16;

        private const int PADDING_VALUE = 6;
        private const int TEXT_PADDING_VALUE = 1;
        private static readonly Size PADDING =
            new Size(PADDING_VALUE * 2, PADDING_VALUE * 2);
        private static readonly Size TEXT_PADDING = new Size(2, 2);
        private static readonly Size SHADOW_OFFSET = new Size(5, 2);

        private const int TEXT_INDENT = 5;

        public static void ShowTip(Point targetLocation, string text) {
            if (_toolTip == null) {
                return;
            }

            // The text is set before the move because the move uses the new size to keep the tip
            // on screen.
            _toolTip.SetText(text);
            _toolTip.MoveInternal(targetLocation);

            // Read before Show, because showing the tip can deactivate the owner and clear this
            // flag through the Deactivate handler.
            bool isOwnerActive = _toolTip.IsOwnerActive;

            if (!_toolTip.Visible) {
                _toolTip.Show();
            }

            if (isOwnerActive) {
                _ownerForm.Activate();
            }

            _toolTip.Invalidate();
        }

        public static void SetOwner(Form ownerForm) {
            // The previous owner's handlers go, and its active state stays only for the same form.
            if (_ownerForm != null && _toolTip != null) {
                _ownerForm.Activated -= _toolTip.OwnerForm_Activated;
                _ownerForm.Deactivate -= _toolTip.OwnerForm_Deactivate;
                _toolTip.IsOwnerActive &= ownerForm == _ownerForm;
            }
            _ownerForm = ownerForm;

            if (_ownerForm == null) {
                return;
            }

            if (_toolTip == null) {
                // The Graphics from the first owner is kept and used for all later text
                // measurement.
                _toolTip = new WinToolTip(ownerForm?.CreateGraphics());
            }

            // The handlers removed above are added again, so the same form is subscribed once.
            _ownerForm.Activated += _toolTip.OwnerForm_Activated;
            _ownerForm.Deactivate += _toolTip.OwnerForm_Deactivate;
        }

        public static void HideTip() {
            if (_toolTip == null) {
                return;
            }

            bool isOwnerActive = _toolTip.IsOwnerActive;

            _toolTip.Hide();

            if (isOwnerActive) {
                _ownerForm.Activate();
            }
        }

        public static void MoveTip(Point targetLocation) {
            _toolTip?.MoveInternal(targetLocation);
        }

        private Graphics ToolTipGraphics { get; }
        internal bool IsOwnerActive { get; private set; }

        /* CONSTR-R */

        private WinToolTip(Graphics parentGraphics) {
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.Selectable, false);

            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            Visible = false;
            TopMost = true;
            Opacity = 0.95f;

            // Text wider than half the primary screen width wraps onto more lines.
            _maxWidth = Screen.PrimaryScreen.Bounds.Width / 2;
            ToolTipGraphics = parentGraphics;
        }

        /* MANAGE */

        private void OwnerForm_Activated(object sender, EventArgs e) {
            IsOwnerActive = true;
        }

        private void OwnerForm_Deactivate(object sender, EventArgs e) {
            IsOwnerActive = false;
        }

        private void MoveInternal(Point newLocation) {
            // On a 1920x1080 screen with a 200x40 tip at (1800,1050), X moves back by 80 to 1720,
            // and because 1050+40+16 reaches past 1080 the tip goes above the point at Y 1050-42 =
            // 1008.
            int rightOffSet = newLocation.X + Size.Width -
                Screen.PrimaryScreen.Bounds.Width;

            if (rightOffSet >= 0) {
                newLocation.X -= rightOffSet;
            }

            if (newLocation.Y + Size.Height + LOWER_MOUSE_CURSOR_PAD -
                Screen.PrimaryScreen.Bounds.Height >= 0) {

                newLocation.Y = newLocation.Y - (Size.Height + UPPER_MOUSE_CURSOR_PAD);
            }
            else {
                newLocation.Y += LOWER_MOUSE_CURSOR_PAD;
            }

            Location = newLocation;
        }

        private void SetText(string newText) {
            _text = newText;

            // MeasureString wraps at _maxWidth, so the height grows for long text.
            Size textSize = ToolTipGraphics.MeasureString(_text, Font,
                _maxWidth).ToSize();

            // update the size of the ToolTip
            Size = textSize + PADDING;
        }

        protected override void OnPaint(PaintEventArgs e) {
            Graphics gfx = e.Graphics;
            Rectangle frame = ClientRectangle;

            // The shadow is the client rectangle shifted by (5,2); the info box drawn next is 2
            // pixels smaller, so the translucent shadow shows along the right and bottom edges.
            frame.Location += SHADOW_OFFSET;
            gfx.FillRectangle(_toolTipShadowBrush, frame);

            frame = ClientRectangle;
            frame.Size -= TEXT_PADDING;

            gfx.FillRectangle(SystemBrushes.Info, frame);
            gfx.DrawRectangle(SystemPens.ControlDarkDark, frame);


            // The text starts 5 pixels in from the left edge of the box.
            frame.X += TEXT_INDENT;
            gfx.DrawString(_text, Font, Brushes.Black, frame, _toolTipFormat);
        }
    }
}
