/*
 * Keeps the configuration of servers, analytics units and the connections between them in one
 * shared in-memory instance, and writes it out as an indented XML settings file. Setters on the
 * store and on its nested info classes set the shared Updated flag through GetInstance, so any
 * edit marks the configuration as changed. SaveXMLFile walks the three lists and writes servers,
 * the first analytics unit, active connections and disabled connections, each under its own
 * element. ServerInfo connects to a video server on demand and caches its cameras and transact
 * sources until a credential change discards them. PelnoNixInfo fetches its configuration through
 * a gateway the first time it is read after any of its fields changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.ServiceModel;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using VideoOS.PelnoNix;
using VideoOS.Sdk.SystemInformation;
using VideoOS.SDK;

namespace ZalnoLor
{
    /// <summary>
    /// Callers reach the single instance only through GetInstance, because the constructor is
    /// protected.
    /// </summary>
    public class DataStorage
    {
        /// <summary>
        /// Unlike the other setters on this class, this one leaves Updated untouched. SaveXMLFile
        /// writes the value only when it is not an empty string, and the field starts as "".
        /// </summary>
        public string SoftwareLicenseCode
        {
            get { return _slc; }
            set { _slc = value; }
        }

        public string ConnectionLicenseKey
        {
            get { return _clk; }
            // GetInstance returns the same object as this once the instance exists, so the setter
            // marks the store itself as changed.
            set { GetInstance().Updated = true; _clk = value; }
        }

        public int AllowedConnections
        {
            get { return _AllowedConnections; }
            set { GetInstance().Updated = true; _AllowedConnections = value; }
        }

        public string AnalyticsServerGuid
        {
            get { return _analyticsServerGuid; }
            set { GetInstance().Updated = true; _analyticsServerGuid = value; }
        }

        /// <summary>
        /// Acts as a dirty flag. Setters here and on the nested info classes set it to true, and
        /// Initialize sets it to false. SaveXMLFile does not clear it, and it sets it when it
        /// generates a missing GUID.
        /// </summary>
        public bool Updated
        {
            get { return _updated; }
            set { _updated = value; }
        }

        /// <summary>
        /// Returns the live list, not a copy. Items added to it directly skip the duplicate check
        /// in AddServer and leave Updated unchanged.
        /// </summary>
        public ArrayList Servers
        {
            get { return _servers; }
        }

        public ArrayList PelnoNixs
        {
            get { return _pelnonixs; }
        }

        public ArrayList Connections
        {
            get { return _connections; }
        }


        /// <summary>
        /// The lists are untyped ArrayLists. Each foreach below casts every element to its info
        /// type, so an element of another type throws InvalidCastException partway through the
        /// loop.
        /// </summary>
        private ArrayList _servers = new ArrayList();
        private ArrayList _pelnonixs = new ArrayList();
        private ArrayList _connections = new ArrayList();
        private int _AllowedConnections;
        private string _clk = "";
        private string _slc = "";
        private string _analyticsServerGuid;
        private bool _updated;

        /// <summary>
        /// Created lazily by GetInstance and shared by every setter that marks the store as
        /// updated.
        /// </summary>
        static DataStorage _instance;

        protected DataStorage()
        {
        }

        /// <summary>
        /// The order of the two steps matters. Assigning AnalyticsServerGuid goes through its
        /// setter, which sets Updated to true, so Updated is reset to false afterwards to leave a
        /// new instance unchanged.
        /// </summary>
        void Initialize()
        {
            AnalyticsServerGuid = "";
            Updated = false;
        }

        public static DataStorage GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DataStorage();
                // Initialize runs only after _instance is assigned, so the GetInstance calls
                // inside the setters it triggers return this object instead of creating another.
                _instance.Initialize();
            }
            return _instance;
        }


        /// <summary>
        /// Searches in order and returns the first server whose trimmed Host equals the name
        /// exactly, including case. Returns null when nothing matches.
        /// </summary>
        public ServerInfo FindServer(string name)
        {
            foreach (ServerInfo serverInfo in _servers)
            {
                if (serverInfo.Host == name)
                {
                    return serverInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// A Host setter can give an existing entry the same host as another, so more than one
        /// entry may match. This count shows that; for example, two entries with host "a" give 2.
        /// </summary>
        public int GetServerCount(string name)
        {
            int count = 0;
            foreach (ServerInfo serverInfo in _servers)
            {
                if (serverInfo.Host == name) count++;
            }
            return count;
        }

        /// <summary>
        /// The name is trimmed before the lookup, and ServerInfo trims it again when it stores it,
        /// so "  a " and "a" count as the same server. A duplicate returns null and leaves Updated
        /// unchanged. A null server throws on Trim.
        /// </summary>
        public ServerInfo AddServer(string server, string user, string password, AuthenticationType authentication)
        {
            if (FindServer(server.Trim()) == null)
            {
                Updated = true;
                ServerInfo serverInfo = new ServerInfo(server, user, password, authentication);
                _servers.Add(serverInfo);
                return serverInfo;
            }
            return null;
        }

        public void RemoveServer(string name)
        {
            // When no server matches, FindServer returns null and ArrayList.Remove finds nothing
            // to remove. Updated is still set to true.
            _servers.Remove(FindServer(name));
            Updated = true;
        }

        // PelnoNix stuff ..............................................
        public PelnoNixInfo FindPelnoNix(string name)
        {
            // Compares the host exactly, without the trimming that AddServer applies to servers.
            foreach (PelnoNixInfo pelnonixInfo in _pelnonixs)
            {
                if (pelnonixInfo.Host == name)
                {
                    return pelnonixInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Rejects a host that is already present and returns null. The PelnoNixInfo constructor
        /// goes through the property setters, which also set Updated on the shared instance.
        /// </summary>
        public PelnoNixInfo AddPelnoNix( string host, string port, string user, string password)
        {
            if (FindPelnoNix(host) == null)
            {
                Updated = true;
                PelnoNixInfo pelnonixInfo = new PelnoNixInfo( host, port, user, password);
                _pelnonixs.Add(pelnonixInfo);
                return pelnonixInfo;
            }
            return null;
        }

        public void RemovePelnoNix(string name)
        {
            // Just as with RemoveServer, an unknown name removes nothing but still marks the store
            // as updated.
            _pelnonixs.Remove(FindPelnoNix(name));
            Updated = true;
        }
        // Connection stuff ..............................................
        public ConnectionInfo FindConnection(string name)
        {
            // Names are matched exactly, and the first match wins.
            foreach (ConnectionInfo connectionInfo in _connections)
            {
                if (connectionInfo.Name == name)
                {
                    return connectionInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// A Name setter can rename a connection so that it collides with another, and this count
        /// shows such duplicates.
        /// </summary>
        public int GetConnectionCount(string name)
        {
            int count = 0;
            foreach (ConnectionInfo connectionInfo in _connections)
            {
                if (connectionInfo.Name == name) count++;
            }
            return count;
        }

        /// <summary>
        /// The connection name must be unique. The ConnectionInfo constructor keeps the camera and
        /// transact source only when a server is given, and the sensor only when an analytics unit
        /// is given.
        /// </summary>
        public ConnectionInfo AddConnection(string name,
                                            bool active,
                                            string location,
                                            bool includeAlertImage,
                                            PelnoNixInfo pelnoNixInfo,
                                            ServerInfo serverInfo,
                                            CameraInfo cameraInfo,
                                            SensorInfo sensorInfo,
                                            TransactSourceInfo transactSourceInfo)
        {
            if (FindConnection(name) == null)
            {
                Updated = true;
                ConnectionInfo connectionInfo = new ConnectionInfo(name,
                                                                   active,
                                                                   location,
                                                                   includeAlertImage,
                                                                   pelnoNixInfo,
                                                                   serverInfo,
                                                                   cameraInfo,
                                                                   sensorInfo,
                                                                   transactSourceInfo);
                _connections.Add(connectionInfo);
                return connectionInfo;
            }
            return null;
        }

        public void RemoveConnection(string name)
        {
            _connections.Remove(FindConnection(name));
            Updated = true;
        }

        /// <summary>
        /// Counts connections whose Active flag is true. These are the ones SaveXMLFile writes
        /// under Connections rather than DisabledConnections.
        /// </summary>
        public int GetActiveConnectionCount()
        {
            int count = 0;
            foreach (ConnectionInfo connectionInfo in _connections)
            {
                if (connectionInfo.Active) count++;
            }
            return count;
        }

        /// <summary>
        /// Errors are shown in a message box and never thrown to the caller. A failed save
        /// therefore returns normally, and Updated keeps whatever value it had.
        /// </summary>
        public void SaveXMLFile()
        {
            string file = "";
            try
            {
                // CreateDirectory does nothing when the folder already exists, so it can run on
                // every save.
                Directory.CreateDirectory(ConfToolGlobals.ConfigurationPath);
                file = Path.Combine(ConfToolGlobals.ConfigurationPath, ConfToolGlobals.ConfigurationFile);
                // Creating an empty file and deleting it at once checks that the path is writable
                // before any XML is written. A failure here shows the message and returns before
                // the writer opens.
                using (File.CreateText(file))
                {
                }
                File.Delete(file);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }

            // With a null encoding, XmlTextWriter writes UTF-8 and leaves the encoding attribute
            // out of the XML declaration.
            XmlTextWriter textWriter = new XmlTextWriter(file, null);
            try
            {
                textWriter.Formatting = Formatting.Indented;
                textWriter.WriteStartDocument();
                textWriter.WriteStartElement("AnalyticsSettings");

                // no empty analytics server guid - create one
                if (AnalyticsServerGuid == "")
                {
                    // This assignment goes through the setter, so saving a store with an empty
                    // GUID marks it as updated. Later saves reuse the same GUID.
                    AnalyticsServerGuid = Guid.NewGuid().ToString();
                }

                textWriter.WriteElementString("analytics_server_guid", AnalyticsServerGuid);
                
                textWriter.WriteStartElement("Servers");
                foreach (ServerInfo host in _servers)
                {
                    SaveServer(textWriter, host);
                }
                textWriter.WriteEndElement();

                textWriter.WriteStartElement("PelnoNixSystems");
                foreach (PelnoNixInfo pelnonixInfo in _pelnonixs)
                {
                    SavePelnoNix(textWriter, pelnonixInfo);
                    // The break keeps only the first analytics unit, so the PelnoNixSystems element
                    // always holds zero or one PelnoNixSystem however many units are in the list.
                    break;
                }
                textWriter.WriteEndElement();


                textWriter.WriteStartElement("Connections");
                // License values that are empty strings are left out, so a reader sees no element
                // at all rather than an empty one.
                if (ConnectionLicenseKey != "")
                {
                    textWriter.WriteElementString("connection_license_key", ConnectionLicenseKey);
                }
                if (SoftwareLicenseCode != "")
                {
                    textWriter.WriteElementString("software_license_code", SoftwareLicenseCode);
                }

                // Connections are split into two passes over the same list by Active. Each
                // connection therefore appears exactly once, either under Connections or under
                // DisabledConnections, in list order.
                foreach (ConnectionInfo connectioninfo in _connections)
                {
                    if (connectioninfo.Active)
                    {
                        WriteConnection(textWriter, connectioninfo);
                    }
                }
                textWriter.WriteEndElement();

                textWriter.WriteStartElement("DisabledConnections");
                foreach (ConnectionInfo connectioninfo in _connections)
                {
                    if (!connectioninfo.Active)
                    {
                        WriteConnection(textWriter, connectioninfo);
                    }
                }
                textWriter.WriteEndElement();

                textWriter.WriteEndDocument();
                textWriter.Flush();
                textWriter.Close();
            }
            catch (Exception e)
            {
                // Closing in the catch releases the file handle. The partly written file stays on
                // disk.
                textWriter.Close();
                MessageBox.Show(e.Message);
                return;
            }
        }

        /// <summary>
        /// Writes the flat server fields that both the Servers section and each Connection element
        /// use. Only non-empty passwords pass through Crypto with the configured key; an empty
        /// password is written as an empty element.
        /// </summary>
        private void SaveServerInfo(XmlTextWriter tw, ServerInfo serverInfo)
        {
            tw.WriteElementString("image_server_url", serverInfo.Host);
            tw.WriteElementString("image_server_userid", serverInfo.User);
            string encpass;
            if (serverInfo.Password != "")
            {
                encpass = new Crypto().Encrypt(serverInfo.Password, ConfToolGlobals.EncryptionKey);
            }
            else
            {
                encpass = "";
            }
            tw.WriteElementString("image_server_password", encpass);
            // Only the three listed authentication types write an element. Any other value leaves
            // image_server_authentication out entirely.
            switch (serverInfo.Authentication)
            {
                case AuthenticationType.Basic:
                    tw.WriteElementString("image_server_authentication", "Basic");
                    break;
                case AuthenticationType.Windows:
                    tw.WriteElementString("image_server_authentication", "Windows");
                    break;
                case AuthenticationType.WindowsDefault:
                    tw.WriteElementString("image_server_authentication", "WindowsDefault");
                    break;
            }
        }

        private void SaveServer(XmlTextWriter tw, ServerInfo serverInfo)
        {
            tw.WriteStartElement("Server");
            SaveServerInfo(tw, serverInfo);
            tw.WriteEndElement();
        }

        /// <summary>
        /// Analytics unit fields are written as plain text except the password, which is encrypted
        /// only when it is non-empty, the same way as in SaveServerInfo.
        /// </summary>
        private void SavePelnoNixInfo(XmlTextWriter tw, PelnoNixInfo pelnonixInfo)
        {
            tw.WriteElementString("pelnonix_host", pelnonixInfo.Host);
            tw.WriteElementString("pelnonix_port", pelnonixInfo.Port);
            tw.WriteElementString("pelnonix_user", pelnonixInfo.User);
            string encpass = "";
            if (pelnonixInfo.Password != "")
            {
                encpass = new Crypto().Encrypt(pelnonixInfo.Password, ConfToolGlobals.EncryptionKey);
            }
            tw.WriteElementString("pelnonix_password", encpass);
        }

        private void SavePelnoNix(XmlTextWriter tw, PelnoNixInfo pelnonixInfo)
        {
            tw.WriteStartElement("PelnoNixSystem");
            SavePelnoNixInfo(tw, pelnonixInfo);
            tw.WriteEndElement();
        }

        // each connection is low security - expose only information needed
        public void WriteConnection(XmlTextWriter tw, ConnectionInfo connectioninfo)
        {
            // The connection name goes in an attribute, and everything else goes in child
            // elements. Every optional part is written only when its reference is not null.
            tw.WriteStartElement("Connection");
            tw.WriteAttributeString("name", connectioninfo.Name);
            if (connectioninfo.CameraInfo != null)
            {
                tw.WriteElementString("camera_guid", connectioninfo.CameraInfo.Id);
                tw.WriteElementString("camera_name", connectioninfo.CameraInfo.Name);
                // The numbers are written in the current culture's integer format. Cameras loaded
                // by ServerInfo.CameraInfos are created with 0 for both sizes.
                tw.WriteElementString("image_width", connectioninfo.CameraInfo.ImageWidth.ToString());
                tw.WriteElementString("image_height", connectioninfo.CameraInfo.ImageHeight.ToString());
            }
            tw.WriteElementString("camera_location", connectioninfo.Location);
            tw.WriteElementString("include_alert_image", connectioninfo.IncludeAlertImage ? "true" : "false");
            if (connectioninfo.SensorInfo != null)
            {
                tw.WriteElementString("pelnonix_sensor_id", connectioninfo.SensorInfo.Id.ToString());
                tw.WriteElementString("pelnonix_sensor_name", connectioninfo.SensorInfo.Name);
            }
            if (connectioninfo.TransactSource != null)
            {
                tw.WriteElementString("transact_name", connectioninfo.TransactSource.Name);
                tw.WriteElementString("transact_port", connectioninfo.TransactSource.Port);
                tw.WriteElementString("transact_source", connectioninfo.TransactSource.Id);
            }

            // The server and analytics unit fields are written directly inside the Connection
            // element, so one Connection repeats the server's host, user, encrypted password and
            // authentication.
            if (connectioninfo.ServerInfo != null)
            {
                SaveServerInfo(tw, connectioninfo.ServerInfo);
            }
            if (connectioninfo.PelnoNixInfo != null)
            {
                SavePelnoNixInfo(tw, connectioninfo.PelnoNixInfo);
            }
            tw.WriteEndElement();
        }

        /// <summary>
        /// Holds the address and credentials of one analytics unit and a lazily fetched
        /// configuration. Every setter sets _reconnect, so the next read of Configuration queries
        /// the gateway again.
        /// </summary>
        public class PelnoNixInfo
        {
            private string _host;
            private string _port;
            private string _user;
            private string _password;
            private VI_DBAction_ResultVI_Agent_Configuration _config;
            private bool _reconnect;

            /// <summary>
            /// Locking on the instance stops two readers from starting UpdateConfiguration at the
            /// same time. UpdateConfiguration takes the same lock again, which is allowed because
            /// Monitor locks can be re-entered.
            /// </summary>
            public VI_DBAction_ResultVI_Agent_Configuration Configuration
            {
                get
                {
                    lock (this)
                    {
                        if (_reconnect)
                            UpdateConfiguration();
                        return _config;
                    }
                }
            }

            public string Host
            {
                get
                {
                    return _host;
                }
                set
                {
                    DataStorage.GetInstance().Updated = true;
                    // Changing any connection field invalidates the cached configuration and also
                    // marks the shared store as updated.
                    _reconnect = true;
                    _host = value;
                }
            }

            public string Port
            {
                get
                {
                    return _port;
                }
                set
                {
                    DataStorage.GetInstance().Updated = true;
                    _reconnect = true;
                    _port = value;
                }
            }

            public string User
            {
                get
                {
                    return _user;
                }
                set
                {
                    DataStorage.GetInstance().Updated = true;
                    _reconnect = true;
                    _user = value;
                }
            }

            public string Password
            {
                get
                {
                    return _password;
                }
                set
                {
                    DataStorage.GetInstance().Updated = true;
                    _reconnect = true;
                    _password = value;
                }
            }

            /// <summary>
            /// Assigns through the setters, so constructing an instance leaves _reconnect true and
            /// sets Updated on the shared store.
            /// </summary>
            public PelnoNixInfo(string host, string port, string user, string password)
            {
                Host = host;
                Port = port;
                User = user;
                Password = password;
            }

            /// <summary>
            /// Compares all four fields with ordinal string equality. This is an overload taking
            /// strings, not an override of object.Equals.
            /// </summary>
            public bool Equals(string host, string port, string user, string password)
            {
                return
                    Host.Equals(host) &&
                    Port.Equals(port) &&
                    User.Equals(user) &&
                    Password.Equals(password);
            }

            /// <summary>
            /// Connects, queries, deserializes the reply and always disconnects in the finally
            /// block. If the connection is refused, the configuration becomes null and _reconnect
            /// becomes false, so nothing is retried until a setter runs or this method is called
            /// again.
            /// </summary>
            public void UpdateConfiguration()
            {
                lock (this)
                {
                    // Connect and Get the Configuration Information
                    GatewayInterface gi = new GatewayInterface();
                    VI_DBAction_ResultVI_Agent_Configuration config = null;

                    string host = Host.Replace("http://", "");
                    host = host.Trim(new char[] { '/', ' ' });
                    string logFolder = Path.Combine(ConfToolGlobals.ConfigurationPath, "Logs");
                    // uint.Parse throws FormatException for a non-numeric or empty Port, before
                    // any connection is made.
                    if (gi.Connect(host, uint.Parse(Port), User, Password, logFolder))
                    {
                        try
                        {
                            string res_ci = gi.DBQuery_ConfigurationInfo(1);
                            if (res_ci != null)
                            {
                                XmlSerializer xs_ci = new XmlSerializer(typeof(VI_DBAction_Result));
                                MemoryStream mem_ci = new MemoryStream(Encoding.UTF8.GetBytes(res_ci));
                                VI_DBAction_Result res = (VI_DBAction_Result)xs_ci.Deserialize(mem_ci);
                                // The cast assumes the reply's Item holds an agent configuration.
                                // Any other item type throws InvalidCastException; Disconnect
                                // still runs, but _reconnect stays true.
                                config = (VI_DBAction_ResultVI_Agent_Configuration)res.Item;
                            }
                        }
                        finally
                        {
                            gi.Disconnect();
                        }
                    }
                    // These assignments run only when no exception escapes, so after a failed
                    // query the next Configuration read tries again.
                    _reconnect = false;
                    _config = config;
                }
            }

            public override string ToString()
            {
                return Host;
            }
        }

        /// <summary>
        /// Identifies a sensor on an analytics unit by name and numeric id. Setting the name or id
        /// marks the store as updated, but the constructor and MatchesCamera do not.
        /// </summary>
        public class SensorInfo
        {
            private string _name;
            private uint _id;
            private bool _matchesCamera;

            public string Name
            {
                get { return _name; }
                set { DataStorage.GetInstance().Updated = true; _name = value; }
            }

            public uint Id
            {
                get { return _id; }
                set { DataStorage.GetInstance().Updated = true; _id = value; }
            }

            public bool MatchesCamera
            {
                get { return _matchesCamera; }
                set { _matchesCamera = value; }
            }

            public SensorInfo(string name, uint id, bool matchesCamera)
            {
                _name = name;
                _id = id;
                _matchesCamera = matchesCamera;
            }

            /// <summary>
            /// Equality uses only Name and Id, so two sensors that differ only in MatchesCamera are
            /// equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                SensorInfo test = obj as SensorInfo;
                if (test == null) return false;

                return Name == test.Name && Id == test.Id;
            }

            public override string ToString()
            {
                // The id comes first in parentheses. For example, Name "Door" with Id 7 gives "(7)
                // Door".
                return string.Format("({1}) {0}", Name, Id);
            }
        }

        /// <summary>
        /// Describes a camera by name and id. Only changes to the name or id mark the store as
        /// updated; the image sizes are kept separately.
        /// </summary>
        public class CameraInfo
        {
            private string _name;
            private string _id;
            private int _imageWidth;
            private int _imageHeight;

            public string Name
            {
                get { return _name; }
                set { DataStorage.GetInstance().Updated = true; _name = value; }
            }

            public string Id
            {
                get { return _id; }
                set { DataStorage.GetInstance().Updated = true; _id = value; }
            }

            public int ImageWidth
            {
                get { return _imageWidth; }
                set { _imageWidth = value; }
            }

            public int ImageHeight
            {
                get { return _imageHeight; }
                set { _imageHeight = value; }
            }

            public CameraInfo(string name, string id, int imageWidth, int imageHeight)
            {
                _name = name;
                _id = id;
                _imageWidth = imageWidth;
                _imageHeight = imageHeight;
            }

            /// <summary>
            /// Width and height are ignored, so a camera stored with size 0x0 equals the same
            /// camera stored with its real size.
            /// </summary>
            public override bool Equals(object obj)
            {
                CameraInfo test = obj as CameraInfo;
                if (test == null) return false;

                return Name == test.Name && Id == test.Id;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Thrown by ServerInfo for connection or transact lookup failures. The TransactSources
        /// getter and ConnectAndUpdate catch it and swallow it.
        /// </summary>
        public class TransactSourceException : Exception
        {
            public TransactSourceException(string message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// Represents one video server. It holds the credentials, a connection object, and cached
        /// camera and transact source lists that ResetConnection discards whenever any credential
        /// changes.
        /// </summary>
        public class ServerInfo
        {
            private string _host;
            private string _user;
            private string _password;
            private AuthenticationType _authentication;
            private List<CameraInfo> _cameraInfos;
            private List<TransactSourceInfo> _transactSources;

            /// <summary>
            /// Starts as an unconnected object, so IsConnected is false until Connect replaces it
            /// with a connected one.
            /// </summary>
            private SystemInfo _systemInfo = new SystemInfo();

            public string Host
            {
                get
                {
                    return _host;
                }
                set
                {
                    DataStorage.GetInstance().Updated = true;
                    ResetConnection();
                    // The host and user are trimmed but the password is not. A null value throws
                    // on Trim after the connection has already been reset.
                    _host = value.Trim();
                }
            }
            public string User
            {
                get
                {
                    return _user;
                }
                set
                {
                    DataStorage.GetInstance().Updated = true;
                    ResetConnection();
                    _user = value.Trim();
                }
            }
            public string Password
            {
                get
                {
                    return _password;
                }
                set
                {
                    DataStorage.GetInstance().Updated = true;
                    ResetConnection();
                    _password = value;
                }
            }
            public AuthenticationType Authentication
            {
                get
                {
                    return _authentication;
                }
                set
                {
                    DataStorage.GetInstance().Updated = true;
                    ResetConnection();
                    _authentication = value;
                }
            }


            public bool IsConnected
            {
                get { return _systemInfo.IsConnected; }
            }

            public List<CameraInfo> CameraInfos
            {
                get
                {
                    // Reading the field once into a local keeps this getter working on a single
                    // list even if ResetConnection sets the field to null meanwhile.
                    List<CameraInfo> cameraInfos = _cameraInfos;
                    if (cameraInfos == null)
                    {
                        // The list is cached before it is filled. When the server is not
                        // connected, an empty list is cached and returned until ResetConnection
                        // clears it.
                        _cameraInfos = cameraInfos = new List<CameraInfo>();

                        lock (cameraInfos)
                        {
                            if (IsConnected)
                            {
                                foreach (VideoOS.Sdk.SystemInformation.Camera camera in _systemInfo.Cameras)
                                {
                                    cameraInfos.Add(new CameraInfo(camera.Name, camera.Id, 0, 0));
                                }
                            }
                        }

                        return cameraInfos;
                    }
                    lock (cameraInfos)
                    {
                        return cameraInfos;
                    }
                }
            }

            /// <summary>
            /// The first read triggers a lookup whose TransactSourceException is ignored.
            /// UpdateTransactSources has already stored a list by then, so a failed lookup returns
            /// an empty or partly filled list instead of null.
            /// </summary>
            public List<TransactSourceInfo> TransactSources
            {
                get
                {
                    List<TransactSourceInfo> transactSources = _transactSources;
                    if (transactSources == null)
                    {
                        try
                        {
                            UpdateTransactSources();
                        }
                        catch (TransactSourceException)
                        {
                            // ignore
                        }
                        return _transactSources;
                    }
                    lock (transactSources)
                    {
                        return transactSources;
                    }
                }
            }

            public VideoOS.Sdk.SystemInformation.SystemInfo SystemInfo
            {
                get
                {
                    return _systemInfo;
                }
            }

            public ServerInfo(string server, string user, string password, AuthenticationType authentication)
            {
                _host = server.Trim();
                _user = user.Trim();
                _password = password;
                _authentication = authentication;
            }

            /// <summary>
            /// An unconnected server shows its host followed by a resource text in brackets. A
            /// connected server shows only its host.
            /// </summary>
            public override string ToString()
            {
                if (!IsConnected)
                {
                    return string.Format("{0} - [{1}]", Host, ZalnoLor.Configuration.Properties.Resources.ServerNotConnected);
                }
                return Host;
            }

            /// <summary>
            /// Marks the current connection as invalidated and drops both cached lists, so the next
            /// read of CameraInfos or TransactSources rebuilds them from the server.
            /// </summary>
            public void ResetConnection()
            {
                lock (_systemInfo)
                {
                    _systemInfo.Invalidated = true;
                }

                if (_cameraInfos != null)
                {
                    lock (_cameraInfos)
                    {
                        _cameraInfos = null;
                    }
                }

                if (_transactSources != null)
                {
                    lock (_transactSources)
                    {
                        _transactSources = null;
                    }
                }


            }

            /// <summary>
            /// Transact lookup failures are ignored here. Callers learn whether the connection
            /// worked only from IsConnected.
            /// </summary>
            public void ConnectAndUpdate()
            {
                Connect();
                try
                {
                    UpdateTransactSources();
                }
                catch (TransactSourceException)
                {
                    // Ignore
                }
            }

            public void Connect()
            {
                lock (_systemInfo)
                {
                    ResetConnection();

                    // The old connection object is replaced by a new one, rather than reconnected,
                    // before the connection is attempted.
                    _systemInfo = new SystemInfo();
                    lock (_systemInfo)
                    {
                        try
                        {
                            // Connection exceptions are swallowed, so a failed connect leaves
                            // IsConnected false and nothing is thrown.
                            _systemInfo.Connect(_host, _user, _password, _authentication);
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                    }
                }
            }

            /// <summary>
            /// Refills the cached transact source list in place under its lock. The list is cleared
            /// first, so a throw anywhere below leaves it empty or holding only the sources found
            /// before the failure.
            /// </summary>
            public void UpdateTransactSources()
            {
                List<TransactSourceInfo> transactSources = _transactSources;
                if (transactSources == null)
                {
                    _transactSources = transactSources = new List<TransactSourceInfo>();
                }
                lock (transactSources)
                {
                    transactSources.Clear();
                    // The not-connected check and GetTransactPort throw TransactSourceException
                    // directly. Only failures inside the web service try block are wrapped with
                    // the port in the message.
                    if (!IsConnected)
                    {
                        throw new TransactSourceException(ZalnoLor.Configuration.Properties.Resources.ServerConnectionFailed);
                    }
                    string transactPort = GetTransactPort(_systemInfo);

                    Uri uri = new Uri(_systemInfo.Url);
                    // The scheme is fixed to http, the host comes from the server URL, ":" plus
                    // the port is added only when the port is non-empty, and the path "/Admin"
                    // follows. For example, port "8080" adds ":8080".
                    string adminUrl = "http://" + uri.Host + (!string.IsNullOrEmpty(transactPort) ? ":" + transactPort : "") + "/Admin";
                    try
                    {
                        EndpointAddress endpoint = new EndpointAddress(adminUrl);
                        BasicHttpBinding binding = new BasicHttpBinding();
                        // This raises the largest reply the binding accepts to 2097152 bytes.
                        binding.MaxReceivedMessageSize = 2097152;
                        TransactAdminWebServiceClient client = new TransactAdminWebServiceClient(binding, endpoint);
                        // The id returned by the service is hashed and passed as the first
                        // argument to every later call.
                        string id = HashTransactID(client.GetId().ToString());
                        VideoOS.Transact.Webservice.WSTransactProvider[] providers = client.GetProviders(id);
                        foreach (VideoOS.Transact.Webservice.WSTransactProvider provider in providers)
                        {
                            // Only providers with this name are read, compared without regard to
                            // case. Sources of any other provider are skipped.
                            if (provider.Name.Equals("Analytics Transact provider", StringComparison.OrdinalIgnoreCase))
                            {
                                VideoOS.Transact.Webservice.WSTransactSource[] sources = client.GetSourcesForProvider(id, provider.Id);
                                foreach (VideoOS.Transact.Webservice.WSTransactSource source in sources)
                                {
                                    VideoOS.Transact.Webservice.WSTransactConfiguration config = client.GetConfiguration(id, source.Id);
                                    // Sources whose configuration id is Guid.Empty are skipped and
                                    // never listed.
                                    if (config.Id != Guid.Empty)
                                    {
                                        VideoOS.Transact.Webservice.WSTransactProperty[] properties = client.GetPropertiesForConfiguration(id, provider.Id, config.Id);
                                        string port = "";
                                        foreach (VideoOS.Transact.Webservice.WSTransactProperty property in properties)
                                        {
                                            if (property.Key == "PortNumber")
                                            {
                                                // The first PortNumber property wins. If none is
                                                // found, the port stays an empty string.
                                                port = property.Value;
                                                break;
                                            }
                                        }
                                        transactSources.Add(new TransactSourceInfo(source.Name, source.Id.ToString(), port));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure is rethrown as TransactSourceException, with the original
                        // message followed by a resource text formatted with the plugin port.
                        throw new TransactSourceException(e.Message + "\n\n" + String.Format(ZalnoLor.Configuration.Properties.Resources.TransactErrorMessage, transactPort));
                    }
                }
            }

            /// <summary>
            /// Finds the transact plugin's port in the server's own configuration. One server type
            /// reads it from the system info XML, and the other reads it from the license entries;
            /// any other type, or a missing entry, ends in the throw after the lock.
            /// </summary>
            private string GetTransactPort(SystemInfo systemInfo)
            {
                lock (systemInfo)
                {
                    if (systemInfo.ServerType == ServerTypes.XProtectProfessional)
                    {
                        XmlDocument systemInfoXml = (XmlDocument)systemInfo.GetSystemInfoXml();
                        if (systemInfoXml == null)
                        {
                            throw new TransactSourceException(ZalnoLor.Configuration.Properties.Resources.ServerConnectionFailed);
                        }

                        foreach (XmlNode pluginConfiguration in systemInfoXml.SelectNodes("/methodresponse/*/pluginconfigurations/pluginconfiguration"))
                        {
                            XmlAttribute attribute = pluginConfiguration.Attributes["plugin"];
                            if (attribute != null && attribute.Value.Equals("VideoOS.RemoteClient.Plugin.Transact\\TransactPlugin"))
                            {
                                XmlNode connectionNode = pluginConfiguration.SelectSingleNode("transactplugin/connections/connection");
                                if (connectionNode != null)
                                {
                                    // The first plugin entry that has a connection node supplies
                                    // the port. Later entries are not examined.
                                    return connectionNode.Attributes["port"].Value;
                                }
                            }
                        }
                    }
                    else if (systemInfo.ServerType == ServerTypes.XProtectEnterprise)
                    {
                        VideoOS.Common.Proxy.Server.ConfigurationInfo configurationInfo =
                            systemInfo.ConfigurationInfo;
                        // A server of this type that returns no configuration is reported as a
                        // connection failure.
                        if (configurationInfo == null)
                        {
                            throw new TransactSourceException(ZalnoLor.Configuration.Properties.Resources.ServerConnectionFailed);
                        }
                        foreach (VideoOS.Common.Proxy.Server.LicenseInfo li in configurationInfo.Licenses)
                        {
                            // The substring check only pre-selects candidates. The license data is
                            // then parsed and the connection node is looked up by path.
                            if (li.Data.Contains("VideoOS.RemoteClient.Plugin.Transact\\TransactPlugin"))
                            {
                                XmlDocument license = new XmlDocument();
                                // Setting XmlResolver to null means LoadXml resolves no external
                                // entities or DTDs while parsing the license data.
                                license.XmlResolver = null;
                                license.LoadXml(li.Data);
                                XmlNode xmlConnection = license.SelectSingleNode("pluginconfiguration/transactplugin/connections/connection");
                                if (xmlConnection != null)
                                {
                                    return xmlConnection.Attributes["port"].Value;
                                }
                            }
                        }
                    }
                }
                // This is reached when the server type matches neither branch or when no plugin
                // entry yields a connection node.
                throw new TransactSourceException(ZalnoLor.Configuration.Properties.Resources.TestTransactionProviderNoPluginInfo);
            }

            /// <summary>
            /// The id is hashed with MD5 over its UTF-8 bytes and Base64-encoded. The 16-byte hash
            /// always becomes a 24-character string that ends in "==".
            /// </summary>
            private string HashTransactID(string id)
            {
                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] inputData = System.Text.Encoding.UTF8.GetBytes(id);
                byte[] hash = md5.ComputeHash(inputData);
                md5.Clear();
                return Convert.ToBase64String(hash);
            }



        }

        /// <summary>
        /// Holds one transact source with its name, id and listening port, as read by
        /// UpdateTransactSources.
        /// </summary>
        public class TransactSourceInfo
        {
            public TransactSourceInfo(string name, string id, string port)
            {
                Name = name;
                Id = id;
                Port = port;
            }

            public string Name { get; set; }
            public string Id { get; set; }
            public string Port { get; set; }

            public override bool Equals(object obj)
            {
                TransactSourceInfo test = obj as TransactSourceInfo;
                if (test == null) return false;

                // All three fields take part in equality, so the same source with a changed port
                // counts as a different source.
                return Name == test.Name && Id == test.Id && Port == test.Port;
            }

            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Links a server camera and transact source to an analytics unit sensor under a unique
        /// name. Every setter marks the store as updated, but the constructor does not.
        /// </summary>
        public class ConnectionInfo
        {
            private string _name;
            private bool _active;
            private string _location;
            private bool _includeAlertImage;
            private PelnoNixInfo _pelnonixInfo;
            private ServerInfo _serverInfo;
            private CameraInfo _cameraInfo;
            private SensorInfo _sensorInfo;
            private TransactSourceInfo _transactSourceInfo;

            public string Name
            {
                get { return _name; }
                set { DataStorage.GetInstance().Updated = true; _name = value; }
            }

            public bool Active
            {
                get { return _active; }
                set { DataStorage.GetInstance().Updated = true; _active = value; }
            }

            public string Location
            {
                get { return _location; }
                set { DataStorage.GetInstance().Updated = true; _location = value; }
            }

            public bool IncludeAlertImage
            {
                get { return _includeAlertImage; }
                set { DataStorage.GetInstance().Updated = true; _includeAlertImage = value; }
            }

            public PelnoNixInfo PelnoNixInfo
            {
                get { return _pelnonixInfo; }
                set { DataStorage.GetInstance().Updated = true; _pelnonixInfo = value; }
            }

            public ServerInfo ServerInfo
            {
                get { return _serverInfo; }
                // A camera belongs to one server, so changing the server drops the chosen camera.
                // The transact source is kept.
                set { DataStorage.GetInstance().Updated = true; _cameraInfo = null; _serverInfo = value; }
            }
            public CameraInfo CameraInfo
            {
                get { return _cameraInfo; }
                set { DataStorage.GetInstance().Updated = true; _cameraInfo = value; }
            }
            public SensorInfo SensorInfo
            {
                get { return _sensorInfo; }
                set { DataStorage.GetInstance().Updated = true; _sensorInfo = value; }
            }
            public TransactSourceInfo TransactSource
            {
                get { return _transactSourceInfo; }
                set { DataStorage.GetInstance().Updated = true; _transactSourceInfo = value; }
            }

            public ConnectionInfo(string name,
                                  bool active,
                                  string location,
                                  bool includeAlertImage,
                                  PelnoNixInfo pelnoNixInfo,
                                  ServerInfo serverInfo,
                                  CameraInfo cameraInfo,
                                  SensorInfo sensorInfo,
                                  TransactSourceInfo transactSourceInfo
                )
            {
                _name = name;
                _active = active;
                _location = location;
                _includeAlertImage = includeAlertImage;
                _pelnonixInfo = pelnoNixInfo;
                _serverInfo = serverInfo;
                // defensive reset
                _cameraInfo = serverInfo == null ? null : cameraInfo;
                // The sensor comes from the analytics unit, so it is kept only when a unit is
                // given. For example, a null unit with a sensor passed in stores null.
                _sensorInfo = pelnoNixInfo == null ? null : sensorInfo;
                _transactSourceInfo = serverInfo == null ? null : transactSourceInfo;
            }

            /// <summary>
            /// Resolves the stored camera id to the live camera object of a connected server.
            /// Returns null when the camera or server is missing, the server is not connected, or
            /// no camera has that id.
            /// </summary>
            public Camera GetCamera()
            {
                if (CameraInfo != null &&
                    ServerInfo != null &&
                    ServerInfo.IsConnected)
                {
                    foreach (Camera camera in ServerInfo.SystemInfo.Cameras)
                    {
                        // Cameras are matched by id only, so a renamed camera is still found.
                        if (camera.Id == CameraInfo.Id)
                        {
                            return camera;
                        }
                    }
                }
                return null;
            }
        }
    }
}
