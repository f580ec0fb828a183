/*
 * Outcome of one connection test, passed on to the next test.
 */
namespace ZalnoLor.Configuration
{
    public enum TestStatus
    {
        Succeeded,
        Failed,
        Skipped
    }
}
