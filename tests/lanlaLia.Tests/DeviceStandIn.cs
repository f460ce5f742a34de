using System;
using System.Diagnostics;

// The clients block thread-pool threads while they wait for replies; run one test at a time so
// no test's timeout runs out waiting for a free thread.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace lanlaLia.Tests
{
    /// <summary>
    /// One device stand-in of stubs/ (Projector, ViosoStation) run on its own loopback address;
    /// it is killed when disposed.
    /// </summary>
    internal sealed class DeviceStandIn : IDisposable
    {
        private readonly Process _process;

        internal DeviceStandIn(string name, string args)
        {
            _process = StubProcess.Start(name, args);
        }

        public void Dispose()
        {
            if (!_process.HasExited) _process.Kill();
            _process.WaitForExit(10000);
            _process.Dispose();
        }
    }
}
