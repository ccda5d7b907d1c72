/*
 * Paints a panel with a gradient background whose direction follows its docking side, a thin dark
 * border, an optional embossed logo string on the right and an embossed caption on the left. The
 * gradient brush is built lazily during paint and thrown away on every dock change, resize or
 * dispose, so the next paint rebuilds it for the new bounds. The two fonts are static and shared
 * by every panel. When LikeCaptionBar is set, pressing and dragging on the panel moves its parent
 * control, with the drag state kept in a field between the mouse handlers.
 */
namespace beltatra.Common.UI.ExtendedControls {
    using System.Windows.Forms;
    using System.Drawing;
    using System;
    using System.ComponentModel;
    using System.Drawing.Drawing2D;

    /// <summary>
    /// Represent GradientPanel.
    /// </summary>
    public class GradientPanel : System.Windows.Forms.Panel {

        //----------------------------------------------------------------------
        // FIELDS
        //----------------------------------------------------------------------

        private static Font fntLogo;
        /// <summary>
        /// Both fonts are static, created once by CreateFonts and shared by every instance.
        /// </summary>
        private static Font fntTitle;

        /// <summary>
        /// The cursor's offset from the parent's location while a caption-bar drag is under way;
        /// Point.Empty means no drag.
        /// </summary>
        private Point pntShift = Point.Empty;
        private Icon iconTitle;

        /// <summary>
        /// Cached background brush, sized to the ClientRectangle at the moment it was created, so
        /// it is dropped whenever the size or docking changes.
        /// </summary>
        private LinearGradientBrush brBack;

        private bool wrapTitle;
        private bool bLikeCaptionBar;

        //----------------------------------------------------------------------
        // CONSTR-R
        //----------------------------------------------------------------------

        /// <summary>
        /// Construct the GradientPanel instance.
        /// </summary>
        public GradientPanel() {
            BorderStyle = BorderStyle.None;
            // User painting done entirely within WM_PAINT, with double buffering, lets OnPaint
            // draw the whole surface in one pass and reduces flicker.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.DoubleBuffer, true);
        }


        //----------------------------------------------------------------------
        // PROPERTIES
        //----------------------------------------------------------------------

        /// <summary>
        /// Gets or sets the icon for placing in the left upper corner.
        /// </summary>
        [Browsable(true)]
        [Description("Icon in the left upper corner")]
        [Category("Appearance")]
        public Icon Icon {
            get { return iconTitle; }
            set { iconTitle = value; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets the panel caption.
        /// </summary>
        [Browsable(true)]
        [Description("Text in the panel")]
        [Category("Appearance")]
        public override string Text {
            get { return base.Text; }
            set { base.Text = value; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the panel caption wraps.
        /// </summary>
        [Browsable(true)]
        [Description("Wrap text")]
        [Category("Appearance")]
        public bool WrapText {
            get { return wrapTitle; }
            set { wrapTitle = value; Invalidate(); }
        }

        /// <summary>
        /// Gets or sets value indicating whether panel show logo.
        /// </summary>
        [Browsable(true)]
        [Description("Draw the logo text in panel")]
        [Category("Appearance")]
        public bool ShowLogo { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether the panel behave
        /// like a caption bar.
        /// </summary>
        [Browsable(true)]
        [Description("Draw the logo text in panel")]
        [Category("Appearance")]
        public bool LikeCaptionBar {
            get { return bLikeCaptionBar; }
            set {
                bLikeCaptionBar = value;
                // The move cursor shows that the panel can be dragged to move its parent.
                Cursor = bLikeCaptionBar ? Cursors.SizeAll : Cursors.Default;
            }
        }


        //----------------------------------------------------------------------
        // MANAGE
        //----------------------------------------------------------------------

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e) {
            // The fonts and the brush are made on demand here because the brush depends on the
            // current size and Dock.
            CreateObjects();

            // With Dock set to Fill, CreateObjects builds no brush, so no gradient is drawn.
            if (brBack != null) {
                e.Graphics.FillRectangle(brBack, ClientRectangle);
            }
            // Width and height are reduced by one because DrawRectangle covers one pixel past the
            // given size, which keeps the right and bottom edges visible.
            e.Graphics.DrawRectangle(SystemPens.ControlDark, new Rectangle(
                ClientRectangle.X, ClientRectangle.Y,
                ClientRectangle.Width - 1, ClientRectangle.Height - 1));

            // Ends up holding the width of the last Label found among the children, not a sum; the
            // logo and the caption keep clear of that width on the right side.
            Int32 nSubControlsWidth = 0;
            foreach (Control objControl in Controls) {
                if (objControl is Label) {
                    nSubControlsWidth = objControl.Width;
                }
            }

            if (ShowLogo) {
                String strLogoText = beltatraRes.Title;
                SizeF objLogoTextSize = e.Graphics.MeasureString(strLogoText, fntLogo);
                // Centers the logo vertically; for a 40-pixel-high panel and a 26-pixel text
                // height the offset is 7, and the text ends 7 pixels plus the label width from the
                // right edge.
                Int32 nLogoTextOffset = (ClientRectangle.Height - (Int32)objLogoTextSize.Height) / 2;

                RectangleF objLogoTextPos = new RectangleF(
                    ClientRectangle.Right - objLogoTextSize.Width - nLogoTextOffset - nSubControlsWidth,
                    nLogoTextOffset,
                    objLogoTextSize.Width + 2,
                    ClientRectangle.Height - nLogoTextOffset);

                // Drawn once in the light color and again two pixels up and left in the control
                // color, which gives an embossed look.
                e.Graphics.DrawString(strLogoText, fntLogo, SystemBrushes.ControlLightLight, objLogoTextPos);
                objLogoTextPos.Offset(-2, -2);
                e.Graphics.DrawString(strLogoText, fntLogo, SystemBrushes.Control, objLogoTextPos);
            }

            // The caption starts 2 pixels in and its width stops short of the label width, so text
            // trimmed with an ellipsis does not run under the label.
            if (Text != String.Empty) {
                RectangleF objTextPos = new RectangleF(2.0f, 0.0f,
                    ClientRectangle.Width - nSubControlsWidth - 2,
                    (Single)ClientRectangle.Height);
                using (StringFormat objStrFmt = new StringFormat()) {
                    objStrFmt.Alignment = StringAlignment.Near;
                    objStrFmt.LineAlignment = StringAlignment.Center;
                    objStrFmt.Trimming = StringTrimming.EllipsisCharacter;
                    // When wrapping is on, MeasureTrailingSpaces replaces NoWrap, which lets the
                    // caption break onto more lines inside the rectangle.
                    objStrFmt.FormatFlags = wrapTitle ?
                        StringFormatFlags.MeasureTrailingSpaces :
                        StringFormatFlags.NoWrap;
                    // Same two-pass emboss as the logo; the -2 offset moves the dark copy to X 0
                    // and Y -2.
                    e.Graphics.DrawString(Text, fntTitle, SystemBrushes.ControlLightLight, objTextPos, objStrFmt);
                    objTextPos.Offset(-2.0f, -2.0f);
                    e.Graphics.DrawString(Text, fntTitle, SystemBrushes.ControlText, objTextPos, objStrFmt);
                }
            }
        }

        /// <summary>
        /// (internal)
        /// </summary>
        public static void CreateFonts() {
            // Each font is created only while it is still null, so after the first call the
            // repeated calls from every paint create nothing.
            if (fntLogo == null) {
                fntLogo = new Font(FontFamily.GenericSerif, 16, FontStyle.Bold);
            }
            if (fntTitle == null) {
                fntTitle = new Font(FontFamily.GenericSerif, 12, FontStyle.Bold);
            }
        }

        /// <summary>
        /// (internal)
        /// </summary>
        private void CreateObjects() {
            CreateFonts();
            // A brush is built only when none is cached; in each docked case the lighter color
            // sits at the edge the panel is docked to.
            if (brBack == null) {
                if (Dock == DockStyle.Top) {
                    brBack = new LinearGradientBrush(ClientRectangle,
                        SystemColors.ControlLightLight,
                        SystemColors.Control, LinearGradientMode.Vertical);
                    return;
                }
                if (Dock == DockStyle.Bottom) {
                    brBack = new LinearGradientBrush(ClientRectangle,
                        SystemColors.Control,
                        SystemColors.ControlLightLight,
                        LinearGradientMode.Vertical);
                    return;
                }
                if (Dock == DockStyle.Left) {
                    brBack = new LinearGradientBrush(ClientRectangle,
                        SystemColors.ControlLightLight,
                        SystemColors.Control,
                        LinearGradientMode.Horizontal);
                    return;
                }
                if (Dock == DockStyle.Right) {
                    brBack = new LinearGradientBrush(ClientRectangle,
                        SystemColors.Control,
                        SystemColors.ControlLightLight,
                        LinearGradientMode.Horizontal);
                    return;
                }
                // An undocked panel gets a diagonal gradient; Fill matches no branch, so brBack
                // stays null and each paint tries again.
                if (Dock == DockStyle.None) {
                    brBack = new LinearGradientBrush(ClientRectangle,
                        SystemColors.Control,
                        SystemColors.ControlLightLight,
                        LinearGradientMode.ForwardDiagonal);
                }
            }
        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDockChanged(EventArgs e) {
            // The cached brush was sized for the old layout, so it is dropped and the repaint
            // rebuilds it.
            if (brBack != null) {
                brBack.Dispose();
                brBack = null;
            }
            Invalidate();
            base.OnDockChanged(e);
        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="eventargs"></param>
        protected override void OnResize(EventArgs eventargs) {
            // A new size needs a new brush, which the next paint builds from the new
            // ClientRectangle.
            if (brBack != null) {
                brBack.Dispose();
                brBack = null;
            }
            Invalidate();
            base.OnResize(eventargs);
        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            // Only the brush is released here; the static fonts are shared with other panels and
            // are left in place.
            if (disposing && brBack != null) {
                brBack.Dispose();
                brBack = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e) {
            if (bLikeCaptionBar) {
                // Cursor.Position is in screen coordinates, so this offset matches Parent.Location
                // only when the parent is placed in screen coordinates, as a top-level form is.
                pntShift.X = Cursor.Position.X - Parent.Location.X;
                pntShift.Y = Cursor.Position.Y - Parent.Location.Y;
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e) {
            // Any mouse release clears the offset and ends the drag.
            pntShift = Point.Empty;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e) {
            // While an offset is held, the parent moves so the cursor keeps that offset; a cursor
            // moving from (500,300) to (520,310) shifts the parent by (20,10).
            if (!pntShift.IsEmpty) {
                Parent.Location = new Point(
                    Cursor.Position.X - pntShift.X,
                    Cursor.Position.Y - pntShift.Y);
            }
            base.OnMouseMove(e);
        }
    }
}
