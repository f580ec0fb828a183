using System.Linq;
using Xunit;
using VideoOS.SDK;
using ZalnoLor;
using ZalnoLor.Configuration.Properties;

namespace Tests
{
    public class VideoServerTests
    {
        private readonly DataStorage _storage = StandInServers.Start();

        [Theory]
        [InlineData("localhost:8081", "Entrance,Checkout 1")]
        [InlineData("localhost:8082", "Warehouse")]
        public void ConnectedServerListsItsCamerasAndTransactionSources(string host, string cameras)
        {
            DataStorage.ServerInfo server = _storage.AddServer(host, "admin", "video", AuthenticationType.Basic);
            try
            {
                // Adding the same host a second time returns null instead of a second entry.
                Assert.Null(_storage.AddServer(host, "admin", "video", AuthenticationType.Basic));
                server.ConnectAndUpdate();

                Assert.Equal(host, server.ToString());
                Assert.Equal(cameras, string.Join(",", server.CameraInfos.Select(c => c.Name)));
                Assert.Equal(new[] { "Checkout 1:9201", "Checkout 2:9202" }, server.TransactSources.Select(s => s.Name + ":" + s.Port));
            }
            finally
            {
                _storage.RemoveServer(host);
            }
            // Checked after the finally block, so the lookup runs only once removal has happened.
            Assert.Null(_storage.FindServer(host));
        }

        [Fact]
        public void WrongPasswordLeavesTheServerNotConnected()
        {
            DataStorage.ServerInfo server = _storage.AddServer("localhost:8081", "admin", "wrong", AuthenticationType.Basic);
            try
            {
                server.ConnectAndUpdate();

                Assert.False(server.IsConnected);
                Assert.Contains(Resources.ServerNotConnected, server.ToString());
                Assert.Empty(server.CameraInfos);
                // Without a connection, UpdateTransactSources throws TransactSourceException whose
                // message is the connection-failed text.
                DataStorage.TransactSourceException e = Assert.Throws<DataStorage.TransactSourceException>(() => server.UpdateTransactSources());
                Assert.Equal(Resources.ServerConnectionFailed, e.Message);
            }
            finally
            {
                _storage.RemoveServer("localhost:8081");
            }
        }
    }
}
