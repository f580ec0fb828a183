/*
 * Bundles three transact checks for one connection into a composite test, each built from the same
 * connection info and test director.
 */
namespace ZalnoLor.Configuration
{
	class TransactTests : ConnectionTestComposite
	{
		public TransactTests(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
			: base(connectionInfo, null)
		{
			AddTest(new TestTransactConnection(connectionInfo, testDirector));
			AddTest(new TestTransactProvider(connectionInfo, testDirector));
			AddTest(new TestTransactSendData(connectionInfo, testDirector));
		}
	}
}
