// Stand-in for the video server SDK: Connect fetches the system information document from the
// stand-in video server (stubs/Servers) with the given credentials, and the members read it.
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using VideoOS.Common.Proxy.Server;
using VideoOS.SDK;

namespace VideoOS.SDK
{
    public enum AuthenticationType
    {
        Basic,
        Windows,
        WindowsDefault
    }
}

namespace VideoOS.Common.Proxy.Server
{
    public class LicenseInfo
    {
        public string Data { get; set; }
    }

    public class ConfigurationInfo
    {
        public LicenseInfo[] Licenses { get; set; }
    }
}

namespace VideoOS.Sdk.SystemInformation
{
    public enum ServerTypes
    {
        XProtectProfessional,
        XProtectEnterprise
    }

    public class Camera
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class SystemInfo
    {
        private XmlDocument _systemInfoXml;
        private bool _connected;

        public bool Invalidated { get; set; }

        public bool IsConnected
        {
            get { return _connected && !Invalidated; }
        }

        public string Url { get; private set; }

        public ServerTypes ServerType { get; private set; }

        public List<Camera> Cameras { get; private set; }

        public ConfigurationInfo ConfigurationInfo { get; private set; }

        public SystemInfo()
        {
            Cameras = new List<Camera>();
        }

        public object GetSystemInfoXml()
        {
            return _systemInfoXml;
        }

        /// <summary>
        /// Throws when the server can't be reached or refuses the credentials; the object then
        /// stays not connected.
        /// </summary>
        public void Connect(string host, string user, string password, AuthenticationType authentication)
        {
            Url = "http://" + host + "/";
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            using (WebClient client = new WebClient())
            {
                client.Credentials = authentication == AuthenticationType.WindowsDefault
                    ? CredentialCache.DefaultCredentials
                    : new NetworkCredential(user, password);
                document.LoadXml(client.DownloadString(Url + "systeminfo.xml"));
            }

            XmlElement systemInfo = (XmlElement)document.SelectSingleNode("/methodresponse/systeminfo");
            ServerType = (ServerTypes)Enum.Parse(typeof(ServerTypes), systemInfo.GetAttribute("servertype"));
            foreach (XmlElement camera in systemInfo.SelectNodes("cameras/camera"))
            {
                Cameras.Add(new Camera { Id = camera.GetAttribute("id"), Name = camera.GetAttribute("name") });
            }
            List<LicenseInfo> licenses = new List<LicenseInfo>();
            foreach (XmlNode license in systemInfo.SelectNodes("licenses/license"))
            {
                licenses.Add(new LicenseInfo { Data = license.InnerText });
            }
            if (ServerType == ServerTypes.XProtectEnterprise)
            {
                ConfigurationInfo = new ConfigurationInfo { Licenses = licenses.ToArray() };
            }
            _systemInfoXml = document;
            _connected = true;
        }
    }
}
