/*
 * A ListView subclass that adds a batch of items in one call and then ends an update, and can
 * switch on its double-buffered painting; DefaultItemDraw reports true in every case.
 */
namespace beltatra.Common.UI {
    using System.Windows.Forms;

    //--------------------------------------------------------------------------

    internal class DoubleBufferedListView : ListView {

        internal bool DefaultItemDraw {
            get { return true; }
        }

        //----------------------------------------------------------------------

        internal void AddRangeTrue(ListViewItem[] items) {
            this.Items.AddRange(items);
            this.EndUpdate();
        }

        //----------------------------------------------------------------------

        internal void SetDoubleBuffered() {
            this.DoubleBuffered = true;
        }
    }
}
