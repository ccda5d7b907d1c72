using System.Drawing;
using System.Windows.Forms;

namespace beltatra.Oper
{
    /// <summary>
    /// A tool strip text box that takes the width the other items leave, shared with the other
    /// such boxes of the strip.
    /// </summary>
    public class ToolStripSpringTextBox : ToolStripTextBox
    {
        public override Size GetPreferredSize(Size constrainingSize)
        {
            if (IsOnOverflow || Owner == null || Owner.Orientation == Orientation.Vertical)
                return DefaultSize;

            // Every other item counts with its preferred width, also one an earlier layout pushed
            // onto the overflow, so that nothing is pushed there.
            int width = Owner.DisplayRectangle.Width;
            int springs = 0;
            foreach (ToolStripItem item in Owner.Items)
            {
                width -= item.Margin.Horizontal;
                if (item is ToolStripSpringTextBox)
                    springs++;
                else
                    width -= item.GetPreferredSize(Size.Empty).Width;
            }
            if (springs > 1)
                width /= springs;

            Size size = base.GetPreferredSize(constrainingSize);
            size.Width = width < DefaultSize.Width ? DefaultSize.Width : width;
            return size;
        }
    }
}
