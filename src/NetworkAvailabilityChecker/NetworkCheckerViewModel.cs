/*
 * Builds the view model for a network monitor window: it lists the machine's adapters into
 * NetworkAdapter, keeps a running text log in Message and watches address changes. The constructor
 * fills the adapter list, turns monitoring on and starts it. MonitorNetworkAvailability attaches
 * OnNetworkAddressChanged to NetworkChange.NetworkAddressChanged, and each later change runs
 * IsNetworkAvailable, which also logs every adapter it checks. Every write to the log goes through
 * LogMessage or OnMonitorNetwork under _messageLock. The refresh command rebuilds only the adapter
 * list; the monitor command clears the log and restarts monitoring.
 */
using System;
using System.Net.NetworkInformation;
using System.Windows.Input;
using Common;

namespace NetworkAvailabilityChecker
{
    public class NetworkCheckerViewModel : PropertyChangedBase
    {
        private string _message;
        private string _networkAdapter;
        /// <summary>
        /// Gates MonitorNetworkAvailability; while false, a monitor call only detaches the handler,
        /// so monitoring stops and nothing is logged.
        /// </summary>
        private bool _canMonitorNetwork;
        // Guards each change to the log, which address-change handlers write off the UI thread.
        private readonly object _messageLock = new object();

        private ICommand _monitorNetworkCommand;
        private ICommand _refreshNetworkCommand;

        public NetworkCheckerViewModel()
        {
            RefreshNetworkCommand = new RelayCommand<object>(OnRefreshNetwork);
            MonitorNetworkCommand = new RelayCommand<object>(OnMonitorNetwork);

            GetNetworkAdapters();
            // Must be set before OnMonitorNetwork runs, since monitoring starts only when this
            // flag is true.
            CanMonitorNetwork = true;
            OnMonitorNetwork(null);
        }

        #region Public

            public string Message
            {
                get { return _message; }
                set { SetValue(ref _message, value); }
            }

            public string NetworkAdapter
            {
                get { return _networkAdapter; }
                set { SetValue(ref _networkAdapter, value); }
            }

            public bool CanMonitorNetwork
            {
                get { return _canMonitorNetwork; }
                set { SetValue(ref _canMonitorNetwork, value); }
            }

            public ICommand MonitorNetworkCommand
            {
                get { return _monitorNetworkCommand; }
                set { _monitorNetworkCommand = value; }
            }

            public ICommand RefreshNetworkCommand
            {
                get { return _refreshNetworkCommand; }
                set { _refreshNetworkCommand = value; }
            }
        #endregion Public

        #region Private

            private void OnRefreshNetwork(object param)
            {
                GetNetworkAdapters();
            }

            private void OnMonitorNetwork(object param)
            {
                // Takes the same lock as LogMessage so the reset cannot interleave with an append
                // that is running on another thread.
                lock (_messageLock)
                {
                    Message = string.Empty;
                }
                MonitorNetworkAvailability();
            }

            private void LogMessage(string message)
            {
                lock (_messageLock)
                {
                    // This reads and then writes Message; without the lock, two appends at once
                    // could both read the old text and one line would be lost. Because every line
                    // is prefixed with a newline, the log begins with an empty line.
                    Message = Message + Environment.NewLine + message;
                }
            }
            
            private void MonitorNetworkAvailability()
            {
                // Detaching first keeps at most one subscription across repeated monitor commands,
                // so an address change is never handled twice; removing a handler that was never
                // attached does nothing.
                NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(OnNetworkAddressChanged);

                if (CanMonitorNetwork)
                {
                    LogMessage(">>> Current Status...  " + DateTime.Now.ToString());
                    GetCurrentNetworkAdaptersStatus();

                    LogMessage(">>> Start monitoring...  " + DateTime.Now.ToString());
                    NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(OnNetworkAddressChanged);
                }
            }

            private void OnNetworkAddressChanged(object sender, EventArgs e)
            {
                // Only an unavailable network gets this line, but IsNetworkAvailable logs each
                // adapter it inspects, so an available network still adds adapter lines.
                if (!IsNetworkAvailable())
                {
                    LogMessage(">>> Network unavailable...  " + DateTime.Now.ToString());
                }
            }

            /// <summary>
            /// Check if any LAN connection is Up.
            /// </summary>
            /// <returns></returns>
            public bool IsNetworkAvailable()
            {
                return IsNetworkAvailable(0);
            }

            /// <summary>
            /// Check if any LAN connection is available, with at least <c>minimumSpeed</c>.
            /// </summary>
            /// <param name="minimumSpeed">Minimum allowed connection speed, in bits per second.</param>
            /// <returns></returns>
            public bool IsNetworkAvailable(long minimumSpeed)
            {
                // Exits before any adapter is inspected or logged when the system reports no
                // network connection at all.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return false;
                }

                // With minimumSpeed 100000000, an adapter reporting a Speed of 10000000 is
                // skipped; with the default of 0, only an adapter reporting a negative speed fails
                // that test.
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // discard because of standard reasons and virtual cards (virtual box, virtual pc, etc.)
                    if (
                        (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) ||
                        (ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel) ||
                        (ni.Speed < minimumSpeed) ||
                        (ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                        (ni.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                        (ni.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                        )
                        continue;

                    string display = ni.Description + " -- " + ni.OperationalStatus.ToString();
                    LogMessage("[" + DateTime.Now.ToString() + "] " + display);

                    // Returns at the first qualifying adapter that is Up, so adapters after it are
                    // neither checked nor logged.
                    if (ni.OperationalStatus == OperationalStatus.Up)
                        return true;
                }

                // Reached when every adapter was filtered out or none of the rest was Up.
                return false;
            }
            private void GetCurrentNetworkAdaptersStatus()
            {
                // Unlike IsNetworkAvailable, this skips no loopback or tunnel types and applies no
                // speed limit, so the status list can include adapters that the availability check
                // ignores.
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // discard virtual cards (virtual box, virtual pc, etc.)
                    if (
                        (ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                        (ni.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                        (ni.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                        )
                        continue;

                    LogMessage(ni.Description + " -- " + ni.OperationalStatus.ToString());
                }
            }
            private void GetNetworkAdapters(bool includeStatus = false)
            {
                // Each append below is a separate property set, so every adapter marks the model
                // dirty on its own; the text begins with a blank line because each entry is
                // prefixed with a newline.
                NetworkAdapter = string.Empty;
                // Get all network interfaces
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // mark virtual cards (virtual box, virtual pc, etc.)
                    if ((ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) || (ni.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        // A description or name containing "virtual" in any case, or the loopback
                        // adapter matched by its exact description, gets the [Virtual] tag.
                        NetworkAdapter += Environment.NewLine + ni.Description + " [Virtual]";
                    }
                    else if (ni.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                    {
                        NetworkAdapter += Environment.NewLine + ni.Description + " [Virtual]";
                    }
                    else
                    {
                        NetworkAdapter += Environment.NewLine + ni.Description;
                    }
                }

                // The timestamp footer is appended after all adapters, separated from them by one
                // empty line.
                NetworkAdapter += Environment.NewLine + Environment.NewLine + "Updated on " + DateTime.Now.ToString();
            }
        #endregion Private
    }
}
