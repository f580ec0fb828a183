/*
 * Each case adds an analytics system on localhost and checks that a second add for the same host
 * gives null. It then asks for the configuration, which is expected only with port 9100 and
 * password "analytics".
 */
using Xunit;
using ZalnoLor;

namespace Tests
{
    public class PelnoNixTests
    {
        private readonly DataStorage _storage = StandInServers.Start();

        [Theory]
        [InlineData("9100", "analytics", true)]
        [InlineData("9100", "wrong", false)]
        [InlineData("9199", "analytics", false)]
        public void ConfigurationComesBackOnlyWithTheRightPortAndPassword(string port, string password, bool answered)
        {
            DataStorage.PelnoNixInfo pelnoNix = _storage.AddPelnoNix("localhost", port, "analytics", password);
            try
            {
                Assert.Null(_storage.AddPelnoNix("localhost", port, "analytics", password));
                pelnoNix.UpdateConfiguration();

                Assert.Equal(answered, pelnoNix.Configuration != null);
            }
            finally
            {
                // Removes the entry by host, so the next case can add "localhost" again despite
                // the duplicate check.
                _storage.RemovePelnoNix("localhost");
            }
        }
    }
}
