using System.IO;
using System.Net.Sockets;
using Resources = ZalnoLor.Configuration.Properties.Resources;

namespace ZalnoLor.Configuration
{
    /// <summary>
    /// Listens on the transaction source's port like the connection test, and sends one test
    /// transaction line to the peer that connects.
    /// </summary>
    class TestTransactSendData : TestTransactConnection
    {
        private const string TestTransaction = "Analytics test transaction";

        public override string TestDescription
        {
            get { return Resources.TestTransactSendData; }
        }

        protected override string FailedMessage
        {
            get { return Resources.TestTransactSendDataFailed; }
        }

        public TestTransactSendData(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
            : base(connectionInfo, testDirector)
        {
        }

        protected override void OnClientConnected(TcpClient client)
        {
            StreamWriter writer = new StreamWriter(client.GetStream());
            writer.WriteLine(TestTransaction);
            writer.Flush();
        }
    }
}
