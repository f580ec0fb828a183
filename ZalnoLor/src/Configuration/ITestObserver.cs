namespace ZalnoLor.Configuration
{
    /// <summary>
    /// Told by the test director when the test it watches starts and ends.
    /// </summary>
    interface ITestObserver
    {
        void TestStarted();
        void TestCompleted(TestStatus status);
    }
}
