/*
 * Runs the real view model against whatever interfaces the machine reports, so its output is
 * checked by counting separators and markers, never by exact text. The tests check that a refresh
 * replaces the adapter listing, that toggling monitoring restarts the log, that every concurrent
 * address-change callback reaches the log, and that an unreachable speed logs nothing.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace NetworkAvailabilityChecker.Tests
{
    /// <summary>
    /// Drives the view model that the window binds to; nothing here depends on which
    /// interfaces the machine has or whether they are up.
    /// </summary>
    public class NetworkCheckerViewModelTests
    {
        private static int Count(string text, string part)
        {
            // The number of split pieces minus one is the number of occurrences: "a,b,c" split on
            // "," gives three pieces, so 2.
            return text.Split(part).Length - 1;
        }

        [Fact]
        public void AdapterListHasALinePerInterfaceAndRefreshReplacesIt()
        {
            var viewModel = new NetworkCheckerViewModel();
            int interfaces = NetworkInterface.GetAllNetworkInterfaces().Length;
            int raised = 0;
            // Subscribed after construction, so only notifications from later calls are counted,
            // and only those named NetworkAdapter.
            viewModel.PropertyChanged += (sender, e) => raised += e.PropertyName == "NetworkAdapter" ? 1 : 0;

            // Checked both before and after the refresh: with 2 interfaces the listing must split
            // into 5 pieces and hold exactly one update stamp.
            void AssertOneListing()
            {
                // A newline before each interface, a blank line, then the time of the update.
                Assert.Equal(interfaces + 3, viewModel.NetworkAdapter.Split(Environment.NewLine).Length);
                Assert.Equal(1, Count(viewModel.NetworkAdapter, "Updated on "));
            }

            AssertOneListing();
            Assert.True(viewModel.RefreshNetworkCommand.CanExecute(null));
            viewModel.RefreshNetworkCommand.Execute(null);
            // A second stamp here would mean the refresh added to the old listing instead of
            // replacing it.
            AssertOneListing();
            Assert.True(raised > 0);
        }

        [Fact]
        public void MonitoringStartsAtLaunchStopsAndRestartsWithAFreshLog()
        {
            var viewModel = new NetworkCheckerViewModel();
            Assert.True(viewModel.CanMonitorNetwork);
            Assert.StartsWith(Environment.NewLine + ">>> Current Status...", viewModel.Message);
            Assert.Equal(1, Count(viewModel.Message, ">>> Start monitoring..."));

            viewModel.CanMonitorNetwork = false;
            viewModel.MonitorNetworkCommand.Execute(null);
            Assert.Equal(string.Empty, viewModel.Message);

            viewModel.CanMonitorNetwork = true;
            viewModel.MonitorNetworkCommand.Execute(null);
            Assert.StartsWith(Environment.NewLine + ">>> Current Status...", viewModel.Message);
            // Exactly one of each marker shows the log was started afresh and not appended to the
            // log from launch.
            Assert.Equal(1, Count(viewModel.Message, ">>> Current Status..."));
            Assert.Equal(1, Count(viewModel.Message, ">>> Start monitoring..."));
        }

        [Fact]
        public void AddressChangesOnSeveralThreadsLoseNoLogLine()
        {
            var viewModel = new NetworkCheckerViewModel();
            // The handler that NetworkChange calls off the UI thread on each address change.
            MethodInfo handler = typeof(NetworkCheckerViewModel).GetMethod("OnNetworkAddressChanged", BindingFlags.NonPublic | BindingFlags.Instance);
            void AddressChanged() => handler.Invoke(viewModel, new object[] { null, EventArgs.Empty });

            int before = Count(viewModel.Message, Environment.NewLine);
            AddressChanged();
            // Lines added by one change, measured so the test does not depend on how many lines an
            // address change writes.
            int perChange = Count(viewModel.Message, Environment.NewLine) - before;

            Parallel.For(0, 4000, i => AddressChanged());
            // 4001 counts the measured call plus the 4000 parallel ones; with 2 lines per change
            // the log must grow by 8002, so any line lost to a race fails the test.
            Assert.Equal(before + 4001 * perChange, Count(viewModel.Message, Environment.NewLine));
        }

        [Fact]
        public void NoAdapterIsFastEnoughForTheLargestSpeed()
        {
            var viewModel = new NetworkCheckerViewModel();
            string log = viewModel.Message;

            Assert.False(viewModel.IsNetworkAvailable(long.MaxValue));
            // Every adapter is filtered out by speed, so none is logged.
            Assert.Equal(log, viewModel.Message);
        }
    }
}
