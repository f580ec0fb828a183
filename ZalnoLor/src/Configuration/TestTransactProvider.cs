/*
 * Fails a connection test when the server's transaction sources, read again from the server, no
 * longer include the connection's chosen source, or when reading them throws a
 * TransactSourceException.
 */
using Resources = ZalnoLor.Configuration.Properties.Resources;

namespace ZalnoLor.Configuration
{
    /// <summary>
    /// Checks that the connection's server still lists the connection's transaction source.
    /// </summary>
    class TestTransactProvider : ConnectionTest
    {
        public override string TestDescription
        {
            get { return Resources.TestTransactProvider; }
        }

        public TestTransactProvider(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
            : base(connectionInfo, testDirector)
        {
            // testDirector must not be null here, although the base class allows a null director;
            // registering in the constructor gives the test its row before any test runs.
            testDirector.RegisterTestCase(this);
        }

        /// <summary>
        /// resultFromPrevious is ignored: the check runs whatever the earlier tests returned.
        /// </summary>
        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            DataStorage.ServerInfo serverInfo = _connectionInfo.ServerInfo;
            try
            {
                serverInfo.UpdateTransactSources();
            }
            catch (DataStorage.TransactSourceException e)
            {
                _errorDescription = e.Message;
                return TestStatus.Failed;
            }

            // Contains relies on how TransactSourceInfo compares for equality, so the connection's
            // source must match an entry in the refreshed list.
            if (!serverInfo.TransactSources.Contains(_connectionInfo.TransactSource))
            {
                _errorDescription = string.Format(Resources.TestTransactProviderFailed, _connectionInfo.TransactSource.Name);
                return TestStatus.Failed;
            }
            return TestStatus.Succeeded;
        }
    }
}
