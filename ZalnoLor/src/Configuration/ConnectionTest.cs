using System;

namespace ZalnoLor.Configuration
{
    /// <summary>
    /// One check of a connection. ExecuteTest tells the director, when there is one, that the test
    /// started and how it ended; an exception out of DoExecuteTest ends it as Failed with the
    /// exception's message.
    /// </summary>
    abstract class ConnectionTest
    {
        protected DataStorage.ConnectionInfo _connectionInfo;
        protected string _errorDescription = "";
        private TestDirector _testDirector;

        public abstract string TestDescription { get; }

        public string ErrorDescription
        {
            get { return _errorDescription; }
        }

        protected ConnectionTest(DataStorage.ConnectionInfo connectionInfo, TestDirector testDirector)
        {
            _connectionInfo = connectionInfo;
            _testDirector = testDirector;
        }

        public TestStatus ExecuteTest(TestStatus resultFromPrevious)
        {
            if (_testDirector != null)
                _testDirector.TestStarted(this);

            TestStatus result;
            try
            {
                result = DoExecuteTest(resultFromPrevious);
            }
            catch (Exception e)
            {
                _errorDescription = e.Message;
                result = TestStatus.Failed;
            }

            if (_testDirector != null)
                _testDirector.TestCompleted(this, result);
            return result;
        }

        protected abstract TestStatus DoExecuteTest(TestStatus resultFromPrevious);

        /// <summary>
        /// Frees what a test cut short still holds.
        /// </summary>
        public virtual void FinalizeTest()
        {
        }
    }
}
