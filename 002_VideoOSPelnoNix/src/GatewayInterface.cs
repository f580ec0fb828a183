namespace VideoOS.PelnoNix {
    using System;

    public class GatewayInterface : IDisposable
    {
        private unsafe int* m_pGatewayHandle;
        private static bool m_FirstTime = true;
        private bool m_Connected;

        public unsafe GatewayInterface()
        {
            this.m_Connected = false;
            this.m_pGatewayHandle = null;
        }

        private unsafe void DisconnectIfConnected()
        {
            if (this.m_Connected)
            {
                this.m_Connected = false;
                if (this.m_pGatewayHandle != null)
                {
                    // Destroy must run before delete, because it reads the handle through the
                    // pointer.
                    Module1.VIGateway_Destroy(*this.m_pGatewayHandle);
                    Module1.delete(this.m_pGatewayHandle);
                    // Nulling the pointer makes a repeat call a no-op instead of a double free.
                    this.m_pGatewayHandle = null;
                }
            }
        }

        public unsafe void Disconnect()
        {
            // Unlike DisconnectIfConnected, this frees the handle whatever the connected flag
            // says.
            this.m_Connected = false;
            if (this.m_pGatewayHandle != null)
            {
                Module1.VIGateway_Destroy(*this.m_pGatewayHandle);
                Module1.delete(this.m_pGatewayHandle);
                this.m_pGatewayHandle = null;
            }
        }

        protected unsafe virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handle is freed here only while the connected flag is set.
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
