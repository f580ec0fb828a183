using System.Linq;
using System.Windows.Forms;
using Xunit;
using VideoOS.SDK;
using ZalnoLor;
using ZalnoLor.AppControls;
using ZalnoLor.Configuration;
using ZalnoLor.Configuration.Properties;

namespace Tests
{
    public class TestButtonTests
    {
        /// <summary>
        /// _storage is the shared instance. The two lists are created per test class instance,
        /// which xUnit makes for each test, so rows do not carry over.
        /// </summary>
        private readonly DataStorage _storage = StandInServers.Start();
        private readonly TestListView _testList = new TestListView();
        private readonly ErrorListBox _errorList = new ErrorListBox();

        /// <summary>
        /// Runs the connection's tests as the main window does and returns each row's test and
        /// status.
        /// </summary>
        private string[] Run(string pelnoNixPassword, string transactPort)
        {
            DataStorage.ServerInfo server = _storage.AddServer("localhost:8081", "admin", "video", AuthenticationType.Basic);
            // A null password registers no analytics system, so the connection has none and its
            // test row reads as skipped.
            DataStorage.PelnoNixInfo pelnoNix = pelnoNixPassword == null ? null : _storage.AddPelnoNix("localhost", "9100", "analytics", pelnoNixPassword);
            try
            {
                server.ConnectAndUpdate();
                // The first source on localhost:8081 is "Checkout 1" with port 9201. A non-null
                // transactPort such as "9299" replaces that port.
                DataStorage.TransactSourceInfo source = server.TransactSources[0];
                DataStorage.ConnectionInfo connection = new DataStorage.ConnectionInfo("door", true, "", false, pelnoNix, server, null, null,
                    new DataStorage.TransactSourceInfo(source.Name, source.Id, transactPort ?? source.Port));
                TestDirector director = new TestDirector(_testList, _errorList) { TestStatus = TestStatus.Succeeded };
                TestStatus result = TestStatus.Succeeded;
                foreach (ConnectionTest test in MainForm.CreateTests(connection, director))
                {
                    // The status returned by one test becomes the input of the next.
                    result = test.ExecuteTest(result);
                }
                // The row's text is the test name and its second sub-item is the status.
                return _testList.Items.Cast<ListViewItem>().Select(row => row.Text + ": " + row.SubItems[1].Text).ToArray();
            }
            finally
            {
                // Runs even when a step throws, so no server or analytics entry is left in the
                // shared storage for other tests.
                _storage.RemoveServer("localhost:8081");
                _storage.RemovePelnoNix("localhost");
            }
        }

        private string[] Errors()
        {
            return _errorList.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
        }

        [Fact]
        public void AnalyticsAndTransactionTestsSucceedAgainstTheStandInServers()
        {
            Assert.Equal(new[]
            {
                Resources.TestPelnoNixConnection + ": " + Resources.TestStatusCompleted,
                Resources.TestStartStopService + ": " + Resources.TestStatusFailed,
                Resources.TestTransactConnection + ": " + Resources.TestStatusCompleted,
                Resources.TestTransactProvider + ": " + Resources.TestStatusCompleted,
                Resources.TestTransactSendData + ": " + Resources.TestStatusCompleted,
            }, Run("analytics", null));
            // In this run only the start/stop service failure reaches the error list.
            Assert.Equal(new[] { Resources.TestStartStopServiceFailed }, Errors());
        }

        [Fact]
        public void WithoutAnAnalyticsSystemItsTestIsSkipped()
        {
            Assert.Equal(Resources.TestPelnoNixConnection + ": " + Resources.TestStatusSkipped, Run(null, null)[0]);
        }

        [Fact]
        public void WrongAnalyticsPasswordAndAPortNobodyConnectsToFail()
        {
            string[] rows = Run("wrong", "9299");

            Assert.Equal(Resources.TestPelnoNixConnection + ": " + Resources.TestStatusFailed, rows[0]);
            // Skip(2) passes over the analytics and service rows. With port 9299, each transaction
            // row must end in the failed status.
            Assert.All(rows.Skip(2), row => Assert.EndsWith(Resources.TestStatusFailed, row));
            // Messages are checked in order. The provider message names the source, while the
            // connection and send-data messages name the replaced port.
            Assert.Equal(new[]
            {
                Resources.TestPelnoNixConnectionFailed,
                Resources.TestStartStopServiceFailed,
                string.Format(Resources.TestTransactConnectionFailed, 9299),
                string.Format(Resources.TestTransactProviderFailed, "Checkout 1"),
                string.Format(Resources.TestTransactSendDataFailed, 9299),
            }, Errors());
        }
    }
}
