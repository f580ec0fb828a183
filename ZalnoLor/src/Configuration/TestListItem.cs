/*
 * A test-list row that observes one test, turning start and completion events into icon and
 * status-text updates through its owning TestListView.
 */
using System.Windows.Forms;
using ZalnoLor.AppControls;

namespace ZalnoLor.Configuration
{
    class TestListItem : ListViewItem, ITestObserver
    {
        public TestListView TestListView
        {
            // Null until the item is added to a list, so the observer methods need the item to be
            // in a TestListView first.
            get { return (TestListView)this.ListView; }
        }

        public TestListItem(string itemText) 
            : base(itemText)
        {
            // Empty second column that receives the status text.
            this.SubItems.Add(new ListViewItem.ListViewSubItem());
        }

        #region ITestObserver Members

        public void TestStarted()
        {
            TestListView.SetItemStatus(this, 0, Properties.Resources.TestStatusInProgress);
        }

        public void TestCompleted(TestStatus status)
        {
            // Icons 0, 1 and 2 mark in progress, succeeded and failed; skipped clears the icon,
            // and any other status leaves the row unchanged.
            switch (status)
            {
                case TestStatus.Succeeded:
                    TestListView.SetItemStatus(this, 1, Properties.Resources.TestStatusCompleted);
                    break;
                case TestStatus.Failed:
                    TestListView.SetItemStatus(this, 2, Properties.Resources.TestStatusFailed);
                    break;
                case TestStatus.Skipped:
                    TestListView.SetItemStatus(this, -1, Properties.Resources.TestStatusSkipped);
                    break;
                default:
                    break;
            }
            
        }
        #endregion
    }
}
