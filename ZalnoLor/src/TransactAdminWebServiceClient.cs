using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using VideoOS.Transact.Webservice;

namespace ZalnoLor
{
    /// <summary>
    /// Client proxy of the Transact admin web service; every call but GetId takes the token made
    /// from the service id.
    /// </summary>
    public class TransactAdminWebServiceClient : ClientBase<ITransactAdminWebService>, ITransactAdminWebService
    {
        public TransactAdminWebServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Makes the call with no synchronization context: Mono's WCF client hands the reply to
        /// the caller's context, which on the UI thread is blocked waiting for it.
        /// </summary>
        private T Call<T>(Func<ITransactAdminWebService, T> call)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return call(Channel);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        public Guid GetId()
        {
            return Call(channel => channel.GetId());
        }

        public WSTransactProvider[] GetProviders(string id)
        {
            return Call(channel => channel.GetProviders(id));
        }

        public WSTransactSource[] GetSourcesForProvider(string id, Guid providerId)
        {
            return Call(channel => channel.GetSourcesForProvider(id, providerId));
        }

        public WSTransactConfiguration GetConfiguration(string id, Guid sourceId)
        {
            return Call(channel => channel.GetConfiguration(id, sourceId));
        }

        public WSTransactProperty[] GetPropertiesForConfiguration(string id, Guid providerId, Guid configurationId)
        {
            return Call(channel => channel.GetPropertiesForConfiguration(id, providerId, configurationId));
        }
    }
}
