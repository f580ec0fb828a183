/*
 * Wraps one native gateway connection behind a handle kept in a natively allocated int cell.
 * Connect creates the handle, stores it in that cell and opens the connection.
 * DBQuery_ConfigurationInfo passes the stored handle to the native query. Disconnect and Dispose
 * destroy the handle and free the cell. The pointer and the connected flag are the shared state,
 * so Connect must succeed before any query returns data.
 */
namespace VideoOS.PelnoNix {
    using System;

    public class GatewayInterface : IDisposable
    {
        /// <summary>
        /// Null while no handle is held; otherwise points to one int that holds the value returned
        /// by VIGateway_Create.
        /// </summary>
        private unsafe int* m_pGatewayHandle;
        private static bool m_FirstTime = true;
        /// <summary>
        /// Set only from the result of VIGateway_Connect; queries and DisconnectIfConnected check
        /// it before touching the handle.
        /// </summary>
        private bool m_Connected;

        public unsafe GatewayInterface()
        {
            this.m_Connected = false;
            this.m_pGatewayHandle = null;
        }

        /// <summary>
        /// Any earlier connection is closed first; the handle is freed again when the connect
        /// fails, so only a connected interface holds one.
        /// </summary>
        public unsafe bool Connect(string host, uint port, string user, string password, string logFolder)
        {
            this.DisconnectIfConnected();
            // The cell comes from the native allocator, so the teardown paths release it with the
            // matching NativeMethods.delete.
            this.m_pGatewayHandle = (int*)NativeMethods.@new(sizeof(int));
            *this.m_pGatewayHandle = NativeMethods.VIGateway_Create(logFolder);
            this.m_Connected = NativeMethods.VIGateway_Connect(*this.m_pGatewayHandle, host, port, user, password);
            if (!this.m_Connected)
            {
                // Disconnect is used here, not DisconnectIfConnected, because m_Connected is
                // already false and the handle still has to be destroyed.
                this.Disconnect();
            }
            return this.m_Connected;
        }

        /// <summary>
        /// Returns the VI_DBAction_Result document for the agent, or null when not connected or
        /// the server has none.
        /// </summary>
        public unsafe string DBQuery_ConfigurationInfo(int agent)
        {
            if (!this.m_Connected)
            {
                return null;
            }
            // Dereferencing is valid because, in this class, m_Connected is true only while the
            // handle cell is allocated.
            return NativeMethods.VIGateway_DBQuery_ConfigurationInfo(*this.m_pGatewayHandle, agent);
        }

        private unsafe void DisconnectIfConnected()
        {
            if (this.m_Connected)
            {
                this.m_Connected = false;
                if (this.m_pGatewayHandle != null)
                {
                    NativeMethods.VIGateway_Destroy(*this.m_pGatewayHandle);
                    NativeMethods.delete(this.m_pGatewayHandle);
                    this.m_pGatewayHandle = null;
                }
            }
        }

        /// <summary>
        /// A repeated call finds the pointer null and only clears the flag.
        /// </summary>
        public unsafe void Disconnect()
        {
            this.m_Connected = false;
            if (this.m_pGatewayHandle != null)
            {
                NativeMethods.VIGateway_Destroy(*this.m_pGatewayHandle);
                NativeMethods.delete(this.m_pGatewayHandle);
                this.m_pGatewayHandle = null;
            }
        }

        protected unsafe virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the handle only when a connection is open.
                this.DisconnectIfConnected();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
