using System;
using System.IO;
using Xunit;
using ZalnoLor;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the stand-in servers from stubs/data once for the whole run; the program's data
    /// are shared, so the tests run one after another.
    /// </summary>
    static class StandInServers
    {
        private static readonly Lazy<bool> _started = new Lazy<bool>(() =>
        {
            StubServers.Program.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            return true;
        });

        public static DataStorage Start()
        {
            ConfToolGlobals.InitializeValues();
            bool started = _started.Value;
            return DataStorage.GetInstance();
        }
    }
}
