// Stand-in for the Transact admin web service's contract and types, served by the stand-in
// servers program (stubs/Servers) and called by the program's TransactAdminWebServiceClient.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace VideoOS.Transact.Webservice
{
    [ServiceContract]
    public interface ITransactAdminWebService
    {
        [OperationContract]
        Guid GetId();

        [OperationContract]
        WSTransactProvider[] GetProviders(string id);

        [OperationContract]
        WSTransactSource[] GetSourcesForProvider(string id, Guid providerId);

        [OperationContract]
        WSTransactConfiguration GetConfiguration(string id, Guid sourceId);

        [OperationContract]
        WSTransactProperty[] GetPropertiesForConfiguration(string id, Guid providerId, Guid configurationId);
    }

    [DataContract]
    public class WSTransactProvider
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class WSTransactSource
    {
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    [DataContract]
    public class WSTransactConfiguration
    {
        [DataMember]
        public Guid Id { get; set; }
    }

    [DataContract]
    public class WSTransactProperty
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
