using System.Collections.Generic;

namespace ZalnoLor.Configuration
{
    /// <summary>
    /// Runs its tests in the order they were added, each given the result of the one before; the
    /// last result is the composite's.
    /// </summary>
    abstract class ConnectionTestComposite : ConnectionTest
    {
        private List<ConnectionTest> _tests = new List<ConnectionTest>();

        public override string TestDescription
        {
            get { return string.Join(", ", _tests.ConvertAll(test => test.TestDescription)); }
        }

        protected ConnectionTestComposite(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
            : base(connectionInfo, testDirector)
        {
        }

        public void AddTest(ConnectionTest test)
        {
            _tests.Add(test);
        }

        protected override TestStatus DoExecuteTest(TestStatus resultFromPrevious)
        {
            TestStatus result = resultFromPrevious;
            foreach (ConnectionTest test in _tests)
            {
                result = test.ExecuteTest(result);
            }
            return result;
        }

        public override void FinalizeTest()
        {
            foreach (ConnectionTest test in _tests)
            {
                test.FinalizeTest();
            }
        }
    }
}
