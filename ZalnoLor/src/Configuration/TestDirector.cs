/*
 * Links each connection test to its row in the test list and routes start and completion events to
 * that row. A failed completion also marks the overall status failed and adds the test's error
 * description to the error list. Events for tests that were never registered are ignored.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ZalnoLor.AppControls;

namespace ZalnoLor.Configuration
{
    class TestDirector
    {
        private Dictionary<ConnectionTest, ITestObserver> _testMap;
        private TestListView _testList;
        private ErrorListBox _errorList;
        /// <summary>
        /// Only ever set to Failed here and never reset, so it stays Failed after the first failure
        /// unless a caller changes it.
        /// </summary>
        private TestStatus _testStatus;

        public TestStatus TestStatus
        {
            get { return _testStatus; }
            set { _testStatus = value; }
        }

        public TestDirector(TestListView testList, ErrorListBox errorList)
        {
            _testList = testList;
            _errorList = errorList;
            _testMap = new Dictionary<ConnectionTest, ITestObserver>();
        }

        public void RegisterTestCase(ConnectionTest testCase)
        {
            TestListItem item = new TestListItem(testCase.TestDescription);
            _testList.Items.Add(item);
            // Registering the same test twice adds a second row, but events then reach only the
            // newer one.
            _testMap[testCase] = item;
        }
        
        public void TestStarted(ConnectionTest testCase)
        {
            if (_testMap.ContainsKey(testCase))
            {
                _testMap[testCase].TestStarted();
            }
        }

        public void TestCompleted(ConnectionTest testCase, TestStatus testStatus)
        {
            if (_testMap.ContainsKey(testCase))
            {
                _testMap[testCase].TestCompleted(testStatus);

                if (testStatus == TestStatus.Failed)
                {
                    _testStatus = TestStatus.Failed;
                    // ErrorListBox draws its own icon and never reads the image index.
                    _errorList.AddItem(new ListViewItem(testCase.ErrorDescription, 3));
                }
            }
        }
    }
}
