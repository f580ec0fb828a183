/*
 * Checks that a Transact source can connect in by listening on its configured TCP port for about
 * 15 seconds. The first connection counts as success; it is handed to OnClientConnected, which
 * subclasses can override, and then closed. FinalizeTest releases the listener and client if a run
 * left them open.
 */
using System;
using System.Net.Sockets;
using ZalnoLor.Configuration;
using Resources = ZalnoLor.Configuration.Properties.Resources;

namespace ZalnoLor.Configuration
{
    class TestTransactConnection : ConnectionTest
    {
        private TcpClient _client;
        private TcpListener _listener;

        public override string TestDescription
        {
            get { return Resources.TestTransactConnection; }
        }

        /// <summary>
        /// Must contain a {0} placeholder; for port 5000 the failure text shows 5000 there.
        /// </summary>
        protected virtual string FailedMessage
        {
            get { return Resources.TestTransactConnectionFailed; }
        }

        public TestTransactConnection(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
            : base(connectionInfo, testDirector)
        {
            testDirector.RegisterTestCase(this);
        }

        /// <summary>
        /// Matters when DoExecuteTest ends early through an exception and skips its own cleanup.
        /// </summary>
        public override void FinalizeTest()
        {
            if (_listener != null)
                _listener.Stop();

            if (_client != null)
                _client.Close();
        }

        protected virtual void OnClientConnected(TcpClient client)
        {
        }

        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            TestStatus result = TestStatus.Succeeded;
            bool clientConnected = false;

            // A non-numeric port makes int.Parse throw, and nothing here catches it.
            int port = int.Parse(_connectionInfo.TransactSource.Port);
            // This constructor listens on all local addresses.
            _listener = new TcpListener(port);
            _listener.Start();

            // Fifteen polls one second apart give the client about 15 seconds; checking Pending
            // first keeps AcceptTcpClient from blocking.
            for (int i = 0; i < 15; ++i)
            {
                if (_listener.Pending())
                {
                    _client = _listener.AcceptTcpClient();
                    clientConnected = true;
                    OnClientConnected(_client);
                    _client.Close();
                    break;
                }
                System.Threading.Thread.Sleep(1000);
            }

            if (!clientConnected)
            {
                result = TestStatus.Failed;
                _errorDescription = String.Format(FailedMessage, port);
            }

            _listener.Stop();

            return result;
        }
    }
}
