/*
 * xUnit tests of FmiAdapterProxy in two setups. Proxies from StartProxy are built on the test
 * output folder and talk to a running adapter host, and the tests check returned statuses and the
 * log lines delivered through the callback. The other tests inject FakeAdapterClient, which
 * answers or throws on every call. They check that exceptions and fatal statuses yield fmiFatal,
 * dispose the client and leave the proxy answering fmiFatal.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using FmiFloMasterContract;
using Xunit;

namespace FmiFloMASTERAdapterClient.Tests
{
    public class FmiAdapterProxyTests : IFmiFloMasterCallbacks
    {
        /// <summary>
        /// The callback writes to this queue, possibly on a service thread, while the test thread
        /// reads it in WaitForLogLine. xUnit creates a new instance per test, so each test starts
        /// with an empty queue.
        /// </summary>
        private readonly ConcurrentQueue<string> logLines = new ConcurrentQueue<string>();

        void IFmiFloMasterCallbacks.CallbackLogger(FmiStatus status, string category, string message)
        {
            this.logLines.Enqueue($"{status} {category}: {message}");
        }

        [Fact]
        public void StartWithoutHostLogsFatalAndReturnsFatal()
        {
            using (var proxy = new FmiAdapterProxy(Path.GetTempPath(), this))
            {
                Assert.Equal(FmiStatus.fmiFatal, proxy.Instantiate("a", FmiType.fmiCoSimulation, "", "", false, false));
                // Exactly one line is expected: the start failure is reported through the callback
                // with category FmiAll, even though Instantiate asked for logging off.
                Assert.StartsWith("fmiFatal FmiAll: Failed to start FmiFloMASTER Adapter Service: ", Assert.Single(this.logLines));
            }
        }

        [Fact]
        public void InstantiateAndFreeInstanceAnswerOk()
        {
            using (var proxy = this.StartProxy())
            {
                Assert.Equal(FmiStatus.fmiOK, proxy.Instantiate("a", FmiType.fmiCoSimulation, "", "", false, false));
                Assert.Equal(FmiStatus.fmiOK, proxy.FreeInstance());
            }
        }

        [Fact]
        public void SetupExperimentAndInitializationModeAnswerOk()
        {
            using (var proxy = this.StartProxy())
            {
                Assert.Equal(FmiStatus.fmiOK, proxy.SetupExperiment(true, 1e-6, 0, true, 10));
                Assert.Equal(FmiStatus.fmiOK, proxy.EnterInitializationMode());
                Assert.Equal(FmiStatus.fmiOK, proxy.ExitInitializationMode());
            }
        }

        [Fact]
        public void GetRealReturnsValuesSetByValueReference()
        {
            using (var proxy = this.StartProxy())
            {
                Assert.Equal(FmiStatus.fmiOK, proxy.SetReal(new uint[] { 3, 7 }, 2, new[] { 1.5, 2.5 }));
                // The references are requested in the reverse order of SetReal, so the result
                // {2.5, 1.5} shows that values follow the requested references, not the order they
                // were stored in.
                var (status, values) = proxy.GetReal(new uint[] { 7, 3 }, 2);
                Assert.Equal(FmiStatus.fmiOK, status);
                Assert.Equal(new[] { 2.5, 1.5 }, values);
            }
        }

        [Fact]
        public void DoStepAdvancesTime()
        {
            using (var proxy = this.StartProxy())
            {
                // Logging is switched on so that the DoStep message reaches the callback; 1 plus
                // the step size 0.5 gives the expected time 1.5.
                proxy.Instantiate("a", FmiType.fmiCoSimulation, "", "", false, true);
                Assert.Equal(FmiStatus.fmiOK, proxy.DoStep(1, 0.5, true));
                // The one-way callback may arrive after DoStep has returned, so the test polls for
                // the line instead of reading it at once.
                Assert.True(this.WaitForLogLine("DoStep to time 1.5"));
            }
        }

        [Fact]
        public void DebugLoggingReachesCallbacksUntilTurnedOff()
        {
            using (var proxy = this.StartProxy())
            {
                Assert.Equal(FmiStatus.fmiOK, proxy.SetDebugLogging(true, 1, new[] { "logAll" }));
                proxy.EnterInitializationMode();
                Assert.True(this.WaitForLogLine("fmiOK logAll: EnterInitializationMode"));
                proxy.SetDebugLogging(false, 0, new string[0]);
                proxy.ExitInitializationMode();
                // This assertion passes only when WaitForLogLine times out, so a passing run
                // always waits the full two seconds. Any line containing ExitInitializationMode
                // within that time fails the test.
                Assert.False(this.WaitForLogLine("ExitInitializationMode"));
            }
        }

        [Fact]
        public void DisposeClosesProxyForEveryLaterCall()
        {
            var proxy = this.StartProxy();
            Assert.Equal(FmiStatus.fmiOK, proxy.Instantiate("a", FmiType.fmiCoSimulation, "", "", false, false));
            // Disposing explicitly instead of through a using block lets the test keep calling the
            // proxy afterwards; both later calls are expected to give fmiFatal.
            proxy.Dispose();
            Assert.Equal(FmiStatus.fmiFatal, proxy.DoStep(0, 1, true));
            Assert.Equal(FmiStatus.fmiFatal, proxy.GetReal(new uint[] { 1 }, 1).status);
        }

        [Theory]
        [InlineData(false, "Unexpected exception during DoStep method: broken")]
        [InlineData(true, "Unexpected communication issue during DoStep method: broken")]
        public void ExceptionLogsFatalAndClosesProxy(bool communication, string message)
        {
            // Every call throws. The flag picks either a CommunicationException or another
            // exception type, and the proxy is expected to report them with the two different
            // messages above.
            var client = new FakeAdapterClient(() =>
                throw (communication ? new CommunicationException("broken") : new InvalidOperationException("broken")));
            var proxy = new FmiAdapterProxy(client, this, ExceptionPolicyFactory.Instance);

            Assert.Equal(FmiStatus.fmiFatal, proxy.DoStep(0, 1, true));
            Assert.Equal($"fmiFatal logStatusFatal: {message}", Assert.Single(this.logLines));
            Assert.True(client.Disposed);
            // After the failure the proxy is expected to answer fmiFatal at once. A call reaching
            // the fake would throw and log again, and the second Single shows that no new line was
            // added.
            Assert.Equal(FmiStatus.fmiFatal, proxy.Instantiate("a", FmiType.fmiCoSimulation, "", "", false, false));
            Assert.Single(this.logLines);
        }

        [Fact]
        public void FatalStatusClosesProxy()
        {
            var client = new FakeAdapterClient(() => FmiStatus.fmiFatal);
            var proxy  = new FmiAdapterProxy(client, this, ExceptionPolicyFactory.Instance);

            // A fatal status returned by the client also disposes it, but unlike an exception it
            // adds no log line.
            Assert.Equal(FmiStatus.fmiFatal, proxy.FreeInstance());
            Assert.True(client.Disposed);
            Assert.Empty(this.logLines);
        }

        [Fact]
        public void GetRealExceptionReturnsFatalWithoutValues()
        {
            var client = new FakeAdapterClient(() => throw new InvalidOperationException("broken"));
            var proxy  = new FmiAdapterProxy(client, this, ExceptionPolicyFactory.Instance);

            var (status, values) = proxy.GetReal(new uint[] { 1 }, 1);
            Assert.Equal(FmiStatus.fmiFatal, status);
            // The values are expected to be empty, neither null nor the fake's {1.0}; Assert.Empty
            // fails on null as well.
            Assert.Empty(values);
            Assert.Equal("fmiFatal logStatusFatal: Unexpected exception during GetReal method: broken", Assert.Single(this.logLines));
            Assert.True(client.Disposed);
        }

        private FmiAdapterProxy StartProxy() => new FmiAdapterProxy(AppDomain.CurrentDomain.BaseDirectory, this);

        /// <summary>
        /// Polls for up to two seconds for a line that contains the text as a substring, and
        /// returns false if none appears.
        /// </summary>
        private bool WaitForLogLine(string text) =>
            SpinWait.SpinUntil(() => this.logLines.Any(line => line.Contains(text)), TimeSpan.FromSeconds(2));

        /// <summary>
        /// Plays both the client and its contract: Contract returns the fake itself, every contract
        /// call returns answer(), and Dispose only records that it was called.
        /// </summary>
        private sealed class FakeAdapterClient : IFmiAdapterClient, IFmiFloMasterContract
        {
            private readonly Func<FmiStatus> answer;

            public FakeAdapterClient(Func<FmiStatus> answer)
            {
                this.answer = answer;
            }

            public bool Disposed { get; private set; }

            public IFmiFloMasterContract Contract => this;

            public void Dispose() => this.Disposed = true;

            public FmiStatus Instantiate(string a, FmiType b, string c, string d, bool e, bool f) => this.answer();

            public FmiStatus FreeInstance() => this.answer();

            public FmiStatus SetDebugLogging(bool a, uint b, string[] c) => this.answer();

            public FmiStatus SetupExperiment(bool a, double b, double c, bool d, double e) => this.answer();

            public FmiStatus EnterInitializationMode() => this.answer();

            public FmiStatus ExitInitializationMode() => this.answer();

            public (FmiStatus, double[]) GetReal(uint[] a, uint b) => (this.answer(), new[] { 1.0 });

            public FmiStatus SetReal(uint[] a, uint b, double[] c) => this.answer();

            public FmiStatus DoStep(double a, double b, bool c) => this.answer();
        }
    }
}
