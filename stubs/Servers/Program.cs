// Stand-in servers for trying the program on this machine, all on loopback, their data in
// stubs/data: the video servers (system information over HTTP with a credentials check), the
// Transact admin web service, the Transact provider that connects to each source's port and
// prints what it receives, and the analytics server that the gateway stand-in talks to.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using VideoOS.Transact.Webservice;

namespace StubServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataFolder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            Start(dataFolder);
            Console.WriteLine("Stand-in servers running; press Ctrl+C to stop.");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts every server listed in servers.xml in the data folder on background threads.
        /// </summary>
        public static void Start(string dataFolder)
        {
            XmlDocument settings = Load(Path.Combine(dataFolder, "servers.xml"));
            foreach (XmlElement video in settings.SelectNodes("/servers/videoserver"))
            {
                StartVideoServer(video, File.ReadAllText(Path.Combine(dataFolder, video.GetAttribute("systeminfo"))));
            }

            XmlElement transact = (XmlElement)settings.SelectSingleNode("/servers/transact");
            TransactAdminService service = new TransactAdminService(Load(Path.Combine(dataFolder, transact.GetAttribute("data"))));
            ServiceHost host = new ServiceHost(service, new Uri("http://localhost:" + transact.GetAttribute("port") + "/Admin"));
            host.AddServiceEndpoint(typeof(ITransactAdminWebService), new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact }, "");
            host.Open();
            foreach (string port in service.ProviderPorts())
            {
                Background(() => ProvideTransactions(int.Parse(port)));
            }

            XmlElement analytics = (XmlElement)settings.SelectSingleNode("/servers/analytics");
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(analytics.GetAttribute("port")));
            listener.Start();
            string configuration = File.ReadAllText(Path.Combine(dataFolder, analytics.GetAttribute("configuration")));
            Background(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Background(() => ServeAnalytics(client, analytics.GetAttribute("user"), analytics.GetAttribute("password"), configuration));
                }
            });
        }

        private static XmlDocument Load(string file)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(file);
            return document;
        }

        private static void Background(ThreadStart work)
        {
            new Thread(work) { IsBackground = true }.Start();
        }

        private static void StartVideoServer(XmlElement video, string systemInfo)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + video.GetAttribute("port") + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + video.GetAttribute("port") + "/");
            listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            listener.Start();
            Background(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    HttpListenerBasicIdentity identity = (HttpListenerBasicIdentity)context.User.Identity;
                    if (identity.Name != video.GetAttribute("user") || identity.Password != video.GetAttribute("password"))
                    {
                        context.Response.StatusCode = 401;
                    }
                    else if (context.Request.Url.AbsolutePath != "/systeminfo.xml")
                    {
                        context.Response.StatusCode = 404;
                    }
                    else
                    {
                        byte[] body = Encoding.UTF8.GetBytes(systemInfo);
                        context.Response.ContentType = "text/xml";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    context.Response.Close();
                }
            });
        }

        /// <summary>
        /// Acts as the Transact provider: keeps connecting to the source's port on this machine
        /// and prints every line it receives there.
        /// </summary>
        private static void ProvideTransactions(int port)
        {
            while (true)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            Console.WriteLine("Transaction received on port {0}: {1}", port, line);
                        }
                    }
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
                Thread.Sleep(1000);
            }
        }

        private static void ServeAnalytics(TcpClient client, string user, string password, string configuration)
        {
            using (client)
            {
                BinaryReader reader = new BinaryReader(client.GetStream());
                BinaryWriter writer = new BinaryWriter(client.GetStream());
                bool loggedIn = false;
                try
                {
                    while (true)
                    {
                        string command = reader.ReadString();
                        if (command == "CONNECT")
                        {
                            loggedIn = reader.ReadString() == user & reader.ReadString() == password;
                            writer.Write(loggedIn);
                        }
                        else if (command == "QUERY_CONFIGURATIONINFO")
                        {
                            reader.ReadInt32();
                            writer.Write(loggedIn);
                            if (loggedIn)
                            {
                                writer.Write(configuration);
                            }
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }

    /// <summary>
    /// The Transact admin web service over the providers, sources and configurations in
    /// transact.xml; every call but GetId needs the MD5 token of the service id.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false)]
    public class TransactAdminService : ITransactAdminWebService
    {
        private readonly XmlDocument _data;
        private readonly Guid _id;

        public TransactAdminService(XmlDocument data)
        {
            _data = data;
            _id = new Guid(data.DocumentElement.GetAttribute("id"));
        }

        public string[] ProviderPorts()
        {
            return _data.SelectNodes("/transact/provider[@name='Analytics Transact provider']/source/property[@key='PortNumber']/@value")
                .Cast<XmlNode>().Select(n => n.Value).ToArray();
        }

        private void CheckToken(string token)
        {
            using (MD5 md5 = MD5.Create())
            {
                if (token != Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(_id.ToString()))))
                {
                    throw new FaultException("Access denied");
                }
            }
        }

        private XmlNodeList Nodes(string token, string xpath)
        {
            CheckToken(token);
            return _data.SelectNodes(xpath);
        }

        public Guid GetId()
        {
            return _id;
        }

        public WSTransactProvider[] GetProviders(string id)
        {
            return Nodes(id, "/transact/provider").Cast<XmlElement>()
                .Select(p => new WSTransactProvider { Id = new Guid(p.GetAttribute("id")), Name = p.GetAttribute("name") }).ToArray();
        }

        public WSTransactSource[] GetSourcesForProvider(string id, Guid providerId)
        {
            return Nodes(id, "/transact/provider[@id='" + providerId + "']/source").Cast<XmlElement>()
                .Select(s => new WSTransactSource { Id = new Guid(s.GetAttribute("id")), Name = s.GetAttribute("name") }).ToArray();
        }

        public WSTransactConfiguration GetConfiguration(string id, Guid sourceId)
        {
            XmlNodeList sources = Nodes(id, "/transact/provider/source[@id='" + sourceId + "']");
            return new WSTransactConfiguration { Id = sources.Count == 0 ? Guid.Empty : new Guid(((XmlElement)sources[0]).GetAttribute("configuration")) };
        }

        public WSTransactProperty[] GetPropertiesForConfiguration(string id, Guid providerId, Guid configurationId)
        {
            return Nodes(id, "/transact/provider[@id='" + providerId + "']/source[@configuration='" + configurationId + "']/property").Cast<XmlElement>()
                .Select(p => new WSTransactProperty { Key = p.GetAttribute("key"), Value = p.GetAttribute("value") }).ToArray();
        }
    }
}
