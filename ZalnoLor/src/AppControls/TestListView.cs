/*
 * List view whose rows show connection tests; SetItemStatus updates a row's icon and status column
 * and may be called from any thread, since it forwards to the UI thread when needed.
 */
using System.Windows.Forms;
using ZalnoLor.AppControls;
using ZalnoLor.Configuration;

namespace ZalnoLor.AppControls
{
    class TestListView : ListView
    {
        public TestListView()
        {
        }

        delegate void SetItemStatusCallback(TestListItem item, int itemIcon, string itemStatus);

        public void SetItemStatus(TestListItem item, int itemIcon, string itemStatus)
        {
            if (this.InvokeRequired)
            {
                SetItemStatusCallback d = new SetItemStatusCallback(SetItemStatus);
                this.Invoke(d, new object[] { item, itemIcon, itemStatus });
            }
            else
            {
                // An index of -1 clears the icon.
                item.ImageIndex = itemIcon;
                // Needs a second column subitem, which TestListItem adds in its constructor.
                item.SubItems[1].Text = itemStatus;
            }
        }
    }
}
