/*
 * These tests check how DataStorage writes its settings file and how MainForm counts active
 * connections. The first test fills the storage with one server, two analytics systems, a licence
 * key and two connections, then saves and reads the XML back. It expects enabled and disabled
 * connections under separate elements, only the first analytics system written, and passwords not
 * stored as plain text. The second test checks ConnectionLimitReached against AllowedConnections.
 * Each test empties the lists it filled in a finally block, so a failing assertion does not leave
 * entries behind.
 */
using System.IO;
using System.Xml;
using Xunit;
using VideoOS.SDK;
using ZalnoLor;

namespace Tests
{
    public class SettingsFileTests
    {
        private readonly DataStorage _storage = StandInServers.Start();

        [Fact]
        public void SavedFileHoldsConnectionsByStateTheFirstAnalyticsSystemAndEncryptedPasswords()
        {
            _storage.Connections.Clear();
            _storage.PelnoNixs.Clear();
            DataStorage.ServerInfo server = _storage.AddServer("localhost:8081", "admin", "video", AuthenticationType.Basic);
            DataStorage.PelnoNixInfo pelnoNix = _storage.AddPelnoNix("first", "9100", "analytics", "analytics");
            _storage.AddPelnoNix("second", "9100", "analytics", "analytics");
            _storage.ConnectionLicenseKey = "CLK-1";
            // The second argument is true for "door" and false for "till". The file is expected to
            // place door under Connections and till under DisabledConnections.
            _storage.AddConnection("door", true, "Hall", false, pelnoNix, server, null, new DataStorage.SensorInfo("Door counter", 1, false), null);
            _storage.AddConnection("till", false, "Shop", true, null, server, null, null, null);
            try
            {
                _storage.SaveXMLFile();

                XmlDocument file = new XmlDocument();
                file.Load(Path.Combine(ConfToolGlobals.ConfigurationPath, ConfToolGlobals.ConfigurationFile));
                Assert.Equal("door", file.SelectSingleNode("/AnalyticsSettings/Connections/Connection/@name").Value);
                Assert.Equal("till", file.SelectSingleNode("/AnalyticsSettings/DisabledConnections/Connection/@name").Value);
                // Two systems were added but only one is expected in the file, the one added
                // first.
                Assert.Equal(1, file.SelectNodes("/AnalyticsSettings/PelnoNixSystems/PelnoNixSystem").Count);
                Assert.Equal("first", file.SelectSingleNode("//PelnoNixSystem/pelnonix_host").InnerText);
                Assert.Equal("CLK-1", file.SelectSingleNode("/AnalyticsSettings/Connections/connection_license_key").InnerText);
                // The expected text is made with the same Crypto and key, so the test relies on
                // Encrypt giving the same output for the same input.
                Assert.Equal(new Crypto().Encrypt("video", ConfToolGlobals.EncryptionKey), file.SelectSingleNode("/AnalyticsSettings/Servers/Server/image_server_password").InnerText);
                // For the analytics password the test only checks that the plain text is not
                // stored.
                Assert.NotEqual("analytics", file.SelectSingleNode("//PelnoNixSystem/pelnonix_password").InnerText);
            }
            finally
            {
                _storage.Connections.Clear();
                _storage.PelnoNixs.Clear();
                _storage.RemoveServer("localhost:8081");
                _storage.ConnectionLicenseKey = "";
            }
        }

        [Fact]
        public void ActiveConnectionsStopAtTheAllowedNumber()
        {
            _storage.Connections.Clear();
            // Trace with a limit of 1: with no connections, true gives false. After one connection
            // with the second argument true, true gives true while false still gives false.
            _storage.AllowedConnections = 1;
            Assert.False(MainForm.ConnectionLimitReached(true));
            _storage.AddConnection("door", true, "", false, null, null, null, null, null);
            try
            {
                Assert.True(MainForm.ConnectionLimitReached(true));
                Assert.False(MainForm.ConnectionLimitReached(false));
            }
            finally
            {
                _storage.Connections.Clear();
            }
        }
    }
}
