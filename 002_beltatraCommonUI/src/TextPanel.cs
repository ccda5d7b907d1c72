/*
 * Draws a Label as a raised frame with a sunken inner border and a drop shadow on the right and
 * bottom, and paints its text clipped inside that frame. MeasureText sizes the text and works out
 * how far it overflows the frame; when it overflows, the user can drag the text with the mouse to
 * bring the hidden part into view. The mouse handlers keep pntOrigin between that negative
 * overflow and zero, and OnPaint draws the text shifted by it. MeasureText needs a window handle,
 * so the size-dependent members remeasure only once the handle exists.
 */
namespace beltatra.Common.UI.ExtendedControls {
    using System;
    using System.Windows.Forms;
    using System.Drawing;

    //--------------------------------------------------------------------------

    public class TextPanel : Label {
        //----------------------------------------------------------------------
        // FIELDS
        //----------------------------------------------------------------------

        private bool            bWrapText;
        /// <summary>
        /// Thickness in pixels of the shadow strips, which is also taken off the frame size.
        /// </summary>
        private Int32           nShadowSize = 3;
        /// <summary>
        /// Text scroll offset; it stays between szExtra and zero, so it is never positive after a
        /// drag.
        /// </summary>
        private Point           pntOrigin = new Point(0, 0);
        /// <summary>
        /// Measured text size with 10 percent added on each axis.
        /// </summary>
        private SizeF           szText = SizeF.Empty;
        /// <summary>
        /// Negative amount by which the text overflows the frame on each axis, or zero when it
        /// fits.
        /// </summary>
        private Size            szExtra = Size.Empty;
        /// <summary>
        /// Screen cursor position at mouse down; Point.Empty means no drag.
        /// </summary>
        private Point           pntCapture = Point.Empty;
        /// <summary>
        /// The value of pntOrigin at mouse down, which the drag deltas are added to.
        /// </summary>
        private Point           pntOffset = Point.Empty;

        /// <summary>
        /// One StringFormat is shared by every TextPanel, so its settings are assigned again right
        /// before each measure and each draw.
        /// </summary>
        private static StringFormat sf = new StringFormat();

        //----------------------------------------------------------------------
        // CONSTR-RS
        //----------------------------------------------------------------------

        public TextPanel() {
            BorderStyle = BorderStyle.None;
        }


        //----------------------------------------------------------------------
        // PROPERTIES
        //----------------------------------------------------------------------

        /// <summary>
        /// Gets or sets the size of the shadow.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The shadow size in pixels")]
        [System.ComponentModel.Category("Appearance")]
        public Int32 ShadowSize {
            get { return nShadowSize; }
            set { nShadowSize = value; if (IsHandleCreated) MeasureText(); Invalidate(); }
        }

        /// <summary>
        /// Gets or sets the panel caption.
        /// </summary>
        public override String Text {
            get { return base.Text; }
            set { base.Text = value; MeasureText(); }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the panel caption wraps.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Wrap text in panel")]
        [System.ComponentModel.Category("Appearance")]
        public bool WrapText {
            get { return bWrapText; }
            set { bWrapText = value; if (IsHandleCreated) MeasureText(); Invalidate(); }
        }


        //----------------------------------------------------------------------
        // MANAGE
        //----------------------------------------------------------------------

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e) {
            // DrawFrame returns the inner rectangle and leaves the Graphics clipped to it.
            RectangleF objTextPos = (RectangleF)DrawFrame(e.Graphics);

            // ContentAlignment values rise by row: the top ones are below 0x10, the middle ones
            // run from 0x10 to 0x40 and the bottom ones are above 0x40; MiddleRight, which is
            // 0x40, gives Center.
            sf.LineAlignment = ((Int32)TextAlign < 0x10) ? StringAlignment.Near :
                (((Int32)TextAlign > 0x40) ? StringAlignment.Far : StringAlignment.Center);
                
            sf.Alignment = (TextAlign == ContentAlignment.BottomLeft ||
                TextAlign == ContentAlignment.MiddleLeft ||
                TextAlign == ContentAlignment.TopLeft) ? StringAlignment.Near :
                    (TextAlign == ContentAlignment.BottomRight ||
                     TextAlign == ContentAlignment.MiddleRight ||
                     TextAlign == ContentAlignment.TopRight) ? StringAlignment.Far : StringAlignment.Center;

            sf.FormatFlags = bWrapText ? StringFormatFlags.FitBlackBox : StringFormatFlags.NoWrap;

            // The text box has the measured size and sits at the inner corner plus the
            // non-positive origin, so dragging slides it left or up and the clip hides whatever
            // falls outside.
            objTextPos = new RectangleF(pntOrigin.X + objTextPos.Location.X,
                pntOrigin.Y + objTextPos.Location.Y, szText.Width,
                szText.Height);
            e.Graphics.DrawString(Text, Font, SystemBrushes.ControlText,
                objTextPos, sf);

        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="gr"></param>
        /// <returns></returns>
        private Rectangle DrawFrame(Graphics gr) {
            Rectangle rectClient = ClientRectangle;
            // For a 100x50 client and a shadow of 3, the raised border covers 97x47, the sunken
            // one 93x43 at (2,2), and the text area is 89x39 at (4,4).
            rectClient.Width -= nShadowSize;
            rectClient.Height -= nShadowSize;
            ControlPaint.DrawBorder3D(gr, rectClient, Border3DStyle.Raised);
            rectClient.Inflate(-2, -2);
            ControlPaint.DrawBorder3D(gr, rectClient, Border3DStyle.SunkenOuter);
            rectClient.Inflate(-2, -2);
            // The bottom and right strips start the shadow size in from the left and top, so the
            // shadow looks cast down and to the right.
            gr.FillRectangle(SystemBrushes.ControlDark,
                ClientRectangle.Left + nShadowSize, ClientRectangle.Bottom - nShadowSize,
                ClientRectangle.Width - nShadowSize,
                nShadowSize);
            gr.FillRectangle(SystemBrushes.ControlDark,
                ClientRectangle.Right - nShadowSize, ClientRectangle.Top + nShadowSize,
                nShadowSize,
                ClientRectangle.Height - nShadowSize);
            // The clip stays on this Graphics for the rest of OnPaint, which keeps the text inside
            // the frame.
            gr.SetClip(rectClient);
            return rectClient;
        }

        /// <summary>
        /// (internal)
        /// </summary>
        private void MeasureText() {
            // This needs the window handle, which is why ShadowSize, WrapText and OnResize call it
            // only after the handle exists.
            Graphics gr = Graphics.FromHwnd(Handle);

            // Alignment and wrapping are set the same way as in OnPaint, so the measured size
            // matches what gets drawn.
            sf.LineAlignment = ((Int32)TextAlign < 0x10) ? StringAlignment.Near :
                (((Int32)TextAlign > 0x40) ? StringAlignment.Far : StringAlignment.Center);

            sf.Alignment = (TextAlign == ContentAlignment.BottomLeft ||
                TextAlign == ContentAlignment.MiddleLeft ||
                TextAlign == ContentAlignment.TopLeft) ? StringAlignment.Near :
                    (TextAlign == ContentAlignment.BottomRight ||
                     TextAlign == ContentAlignment.MiddleRight ||
                     TextAlign == ContentAlignment.TopRight) ? StringAlignment.Far : StringAlignment.Center;

            sf.FormatFlags = bWrapText ? StringFormatFlags.FitBlackBox : StringFormatFlags.NoWrap;
            // A layout width of 0 places no width limit on the measurement.
            szText = gr.MeasureString(Text, Font, 0, sf);
            gr.Dispose();
            // Adds 10 percent, so a 120x20 measurement becomes 132x22.
            szText.Width += szText.Width / 10f;
            szText.Height += szText.Height / 10f;
            // Overflow is the client size minus two shadows and 4 border pixels, minus the text;
            // with width 100, shadow 3 and text 132 it is 100 - 10 - 132 = -42, so the text can
            // slide 42 pixels left.
            szExtra.Width = ClientRectangle.Width -
                (2 * nShadowSize + 4) -
                (Int32)szText.Width;
            szExtra.Height = ClientRectangle.Height -
                (2 * nShadowSize + 4) -
                (Int32)szText.Height;
            // Spare room becomes zero because the text moves only when it is larger than the
            // frame.
            if (szExtra.Width > 0) {
                szExtra.Width = 0;
            }
            if (szExtra.Height > 0) {
                szExtra.Height = 0;
            }
            // A text dragged earlier keeps its origin only as far as the new limits allow.
            pntOrigin.X = Math.Max(pntOrigin.X, szExtra.Width);
            pntOrigin.Y = Math.Max(pntOrigin.Y, szExtra.Height);
            // A hand cursor shows that there is hidden text to drag into view.
            Cursor = (szExtra.Width < 0) || (szExtra.Height < 0) ?
                Cursors.Hand : Cursors.Default;
        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e) {
            // The drag limits follow the panel size once the text has been measured.
            if (IsHandleCreated) MeasureText();
            base.OnResize(e);
        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e) {
            // Each press records the screen cursor and the current origin, and every later move is
            // measured from these.
            pntCapture = Cursor.Position;
            pntOffset = pntOrigin;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e) {
            // Clearing the capture point ends the drag; the origin keeps its last value.
            pntCapture = Point.Empty;

            base.OnMouseUp(e);
        }

        /// <summary>
        /// (internal)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e) {
            if (!pntCapture.IsEmpty) {
                Point pntCursor = Cursor.Position;
                // The new origin is the start origin plus the cursor travel, then clamped to the
                // range from szExtra to 0; with an overflow of -42, an origin of -5 and a drag of
                // 10 to the right, the result 5 is clamped to 0.
                pntOrigin.X = pntOffset.X + pntCursor.X - pntCapture.X;
                pntOrigin.Y = pntOffset.Y + pntCursor.Y - pntCapture.Y;
                if (pntOrigin.X < szExtra.Width) {
                    pntOrigin.X = szExtra.Width;
                }
                if (pntOrigin.X > 0) {
                    pntOrigin.X = 0;
                }
                if (pntOrigin.Y < szExtra.Height) {
                    pntOrigin.Y = szExtra.Height;
                }
                if (pntOrigin.Y > 0) {
                    pntOrigin.Y = 0;
                }
                // Update paints right away instead of waiting for the next paint message, so the
                // text follows the mouse.
                Invalidate();
                Update();
            }
            base.OnMouseMove(e);
        }
    }
}
