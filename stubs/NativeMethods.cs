// Stand-in for the analytics gateway's native library: each gateway is a TCP connection to the
// stand-in analytics server (stubs/Servers), which checks the credentials and answers queries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;

public static unsafe class NativeMethods
{
    private static readonly Dictionary<int, TcpClient> _gateways = new Dictionary<int, TcpClient>();
    private static int _lastHandle;

    public static void* @new(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    public static void delete(void* pointer)
    {
        Marshal.FreeHGlobal((IntPtr)pointer);
    }

    /// <summary>
    /// The stand-in keeps no log, so the log folder is not used.
    /// </summary>
    public static int VIGateway_Create(string logFolder)
    {
        lock (_gateways)
        {
            _gateways[++_lastHandle] = null;
            return _lastHandle;
        }
    }

    /// <summary>
    /// Returns false when the server can't be reached or refuses the user and password.
    /// </summary>
    public static bool VIGateway_Connect(int handle, string host, uint port, string user, string password)
    {
        TcpClient client;
        try
        {
            client = new TcpClient(host, (int)port);
        }
        catch (SocketException)
        {
            return false;
        }
        lock (_gateways)
        {
            _gateways[handle] = client;
        }
        BinaryWriter writer = new BinaryWriter(client.GetStream());
        writer.Write("CONNECT");
        writer.Write(user);
        writer.Write(password);
        return new BinaryReader(client.GetStream()).ReadBoolean();
    }

    /// <summary>
    /// Returns the VI_DBAction_Result document, or null when the server has none.
    /// </summary>
    public static string VIGateway_DBQuery_ConfigurationInfo(int handle, int agent)
    {
        TcpClient client;
        lock (_gateways)
        {
            client = _gateways[handle];
        }
        BinaryWriter writer = new BinaryWriter(client.GetStream());
        writer.Write("QUERY_CONFIGURATIONINFO");
        writer.Write(agent);
        BinaryReader reader = new BinaryReader(client.GetStream());
        return reader.ReadBoolean() ? reader.ReadString() : null;
    }

    public static void VIGateway_Destroy(int handle)
    {
        lock (_gateways)
        {
            if (_gateways[handle] != null)
            {
                _gateways[handle].Close();
            }
            _gateways.Remove(handle);
        }
    }
}
