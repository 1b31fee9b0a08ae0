using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Bridge;
using Resto.Front.Api;
using Xunit;

// PluginContext and the client's socket are shared statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LormeDor.Plugins.CalleLio.Tests
{
    /// <summary>Plays the front around each test: the bridge stand-in on the default address and a fresh front.</summary>
    static class Host
    {
        static Host() => new BridgeServer(5000, 1000.00m).Start();

        public static FrontHost NewFront() =>
            PluginContext.Front = new FrontHost(Path.Combine(Path.GetTempPath(), "CalleLio.Tests", Guid.NewGuid().ToString()));

        public static void WaitFor(Func<bool> condition)
        {
            var timer = Stopwatch.StartNew();
            while (!condition() && timer.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(20);
            Assert.True(condition());
        }
    }
}
