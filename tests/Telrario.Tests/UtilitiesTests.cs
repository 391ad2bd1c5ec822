/*
 * Exercises four utilities in independent tests: method-signature parsing, an async auto-reset
 * event, a periodic action runner and a registry wrapper. Each test builds its own objects, and
 * only the registry test touches shared machine state, which it removes in a finally block.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Telrario.Common.Policy;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using Xunit;

namespace Telrario.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void ASignatureWithoutAClassGivesTheMethodAndAnEmptyClass()
        {
            // No class part comes before the method name, so ClassType comes back as an empty
            // string rather than null, and the ByRef marker stays part of its parameter's type
            // string.
            var signature = MethodSignatureParser.ParseMethodSignature("Int32 TryParse(System.String,Int32 ByRef)");

            Assert.Equal("Int32", signature.ReturnType);
            Assert.Equal(string.Empty, signature.ClassType);
            Assert.Equal("TryParse", signature.MethodName);
            Assert.Equal(new[] { "System.String", "Int32 ByRef" }, signature.ParameterTypes);
        }

        [Fact]
        public void ASetThatFindsOnlyCanceledWaitersIsKeptForTheNextWait()
        {
            var resetEvent = new AsyncAutoResetEvent();
            var cancellation = new CancellationTokenSource();
            var canceled = resetEvent.WaitAsync(cancellation.Token);
            // The waiter is cancelled before Set runs, so Set finds only a cancelled waiter.
            cancellation.Cancel();

            resetEvent.Set();

            Assert.True(canceled.IsCanceled);
            // The five-second bound turns a lost signal into a failed assertion instead of a hung
            // test.
            Assert.True(resetEvent.WaitAsync().Wait(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void StopWhileTheActionRunsEndsTheRepetition()
        {
            var runs = 0;
            var running = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            using (var runner = new PeriodicActionRunner(() =>
            {
                Interlocked.Increment(ref runs);
                running.Set();
                release.Wait();
            }, 20))
            {
                Assert.True(running.Wait(TimeSpan.FromSeconds(5)));
                // Stop is called while the first run is still blocked on release.
                runner.Stop();
                release.Set();
                // 300 ms spans many 20 ms periods, so any further run after Stop would have raised
                // the count above one.
                Thread.Sleep(300);

                Assert.Equal(1, runs);
            }
        }

        [Fact]
        public void TheRegistryGivesTheDefaultForAMissingValueAndNullForAMissingSubkey()
        {
            const string keyName = @"SOFTWARE\Telrario.Tests.Utilities";
            // Writing under LocalMachine needs rights to create keys there; the finally block
            // deletes the key tree without throwing if it is already gone.
            Registry.LocalMachine.CreateSubKey(keyName).Dispose();
            try
            {
                var registryWrap = new RegistryWrap(null, null);

                // The key exists but the value name does not, so the supplied default is returned.
                Assert.Equal("fallback", registryWrap.GetValue(keyName, "Missing", "fallback", true));
                using (var key = registryWrap.GetKey(keyName))
                {
                    Assert.Null(key.OpenSubKey("Missing"));
                }
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyName, false);
            }
        }
    }
}
