using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using VpnSDK;
using VpnSDK.Interfaces;

namespace RalraNex
{
    /// <summary>
    /// The client's connection monitor over the VPN SDK. As the SDK reports connecting,
    /// connected, disconnected or an error, it updates the windows it holds: the compact panel, the
    /// locations window and the protocol settings.
    /// </summary>
    public class SDKMonitor
    {
        private static readonly TimeSpan LocationsMaxAge = TimeSpan.FromHours(1);
        private DateTime _locationsLoaded = DateTime.MinValue;
        private Locations _locationsWindow;
        private ProtocolSettings _protocolWindow;

        public SdkManager WlvpnSdkManager { get; } = new SdkManager();
        public ILocation WlvpnLocation { get; private set; }
        public string Country { get; private set; } = string.Empty;
        public string City { get; private set; } = string.Empty;
        public string StatusButton { get; private set; } = "Connect";
        public bool ButtonEnable { get; private set; }
        public bool LocationsRefreshing { get; private set; }
        public bool AllCitiesPing { get; private set; }
        public VPNWindow VpnWindow { get; set; }
        public VPNWindowExpanded VpnExpandedWindow { get; set; }

        public SDKMonitor()
        {
            WlvpnSdkManager.AllowOnlyVPNConnectivity = Utils.AppSettingsHelper.GetValue("KillSwitch").Equals("1");
            WlvpnSdkManager.Scramble = Utils.AppSettingsHelper.GetValue("scramble").Equals("1");
            WlvpnSdkManager.StatusChanged += OnStatusChanged;
        }

        public void setLocation(ILocation location)
        {
            WlvpnLocation = location;
            Country = location.Country;
            City = location.City;
        }

        /// <summary>
        /// Loads and pings the locations behind the grey panel and its spinner. The chosen location
        /// is kept; before any is chosen it is the first, best available.
        /// </summary>
        public async Task LoadLocations()
        {
            LocationsRefreshing = true;
            ButtonEnable = false;
            AllCitiesPing = false;
            VpnWindow.vpnGrayRectangle.Visibility = Visibility.Visible;
            VpnWindow.loadingspinner.Visibility = Visibility.Visible;
            VpnWindow.AnimateLoadingSpinner(true);
            VpnWindow.Connect.IsEnabled = false;
            string selectedId = WlvpnLocation?.Id;
            await WlvpnSdkManager.RefreshLocationsAsync();
            _locationsLoaded = DateTime.Now;
            setLocation(WlvpnSdkManager.Locations.FirstOrDefault(l => l.Id == selectedId) ?? WlvpnSdkManager.Locations[0]);
            LocationsRefreshing = false;
            ButtonEnable = true;
            AllCitiesPing = true;
            VpnWindow.AnimateLoadingSpinner(false);
            VpnWindow.loadingspinner.Visibility = Visibility.Collapsed;
            VpnWindow.vpnGrayRectangle.Visibility = Visibility.Collapsed;
            VpnWindow.Connect.IsEnabled = true;
            VpnWindow.SpinnerAnimation(false);
        }

        public async void RefreshLocationsIfNeeded()
        {
            if (DateTime.Now - _locationsLoaded > LocationsMaxAge)
            {
                await LoadLocations();
            }
        }

        public async void ConnectToVPN(ILocation location)
        {
            await WlvpnSdkManager.ConnectAsync(location);
        }

        public async Task DisconnectVPN()
        {
            await WlvpnSdkManager.DisconnectAsync();
        }

        public bool CheckTapDriverInstalled()
        {
            return WlvpnSdkManager.IsTapInstalled();
        }

        public bool InstallTapDriver()
        {
            return WlvpnSdkManager.InstallTapDriver();
        }

        /// <summary>
        /// Protocol 1 is IKEv2; 2 is OpenVPN, over "tcp" or "udp".
        /// </summary>
        public void SetProtocol(int protocol, string openVpnType)
        {
            WlvpnSdkManager.Protocol = protocol == 1 ? "IKEv2" : "OpenVPN";
            WlvpnSdkManager.OpenVpnType = openVpnType;
        }

        public void SetScramble(bool scramble)
        {
            WlvpnSdkManager.Scramble = scramble;
        }

        public void GetLocationsWindow(Locations locations)
        {
            _locationsWindow = locations;
            locations.Closed += (sender, e) =>
            {
                if (_locationsWindow == locations)
                {
                    _locationsWindow = null;
                }
            };
        }

        public void GetProtocolWindow(ProtocolSettings protocolSettings)
        {
            _protocolWindow = protocolSettings;
        }

        private void OnStatusChanged(object sender, ConnectionStatus status)
        {
            bool connecting = status == ConnectionStatus.Connecting;
            StatusButton = status == ConnectionStatus.Connected ? "Disconnect" : "Connect";
            ButtonEnable = !connecting;
            // While connecting the caption is empty and the spinner turns in its place.
            VpnWindow.Connect.Content = connecting ? string.Empty : StatusButton;
            VpnWindow.Connect.IsEnabled = !connecting;
            VpnWindow.spinner.Visibility = connecting ? Visibility.Visible : Visibility.Collapsed;
            VpnWindow.SpinnerAnimation(connecting);
            VpnWindow.EnableProtocolMenu(!connecting);
            VpnWindow.EnableDisableProtocolsButton(!connecting);
            if (connecting)
            {
                VpnWindow.ErrorVPN.Visibility = Visibility.Collapsed;
                VpnWindow.NetworkInfoShow(Visibility.Collapsed);
            }
            else if (status == ConnectionStatus.Error)
            {
                VpnWindow.VPNError();
            }
            else
            {
                VpnWindow.NetworkInfoShow(Visibility.Visible);
            }
            UpdateLocationsWindow(status);
            UpdateProtocolWindow(status);
        }

        private void UpdateLocationsWindow(ConnectionStatus status)
        {
            if (_locationsWindow == null || status == ConnectionStatus.Disconnected)
            {
                return;
            }
            if (status == ConnectionStatus.Connecting)
            {
                // A connection from the bottom button turns that button's own spinner.
                if (!_locationsWindow.connectfrombutton)
                {
                    _locationsWindow.ConnectAnimation(false);
                }
                return;
            }
            if (status == ConnectionStatus.Connected)
            {
                if (_locationsWindow.connectfrombutton)
                {
                    _locationsWindow.btnSelectedConnected();
                }
                else
                {
                    _locationsWindow.ConnectAnimation(true);
                }
            }
            else if (_locationsWindow.connectfrombutton)
            {
                _locationsWindow.btnSelectedError();
            }
            else
            {
                _locationsWindow.ErrorConnected();
            }
            _locationsWindow = null;
        }

        private void UpdateProtocolWindow(ConnectionStatus status)
        {
            if (_protocolWindow == null || status == ConnectionStatus.Disconnected)
            {
                return;
            }
            _protocolWindow.SpinnerAnimation(status == ConnectionStatus.Connecting);
            if (status == ConnectionStatus.Connected)
            {
                _protocolWindow.goBackMainPanel();
                _protocolWindow = null;
            }
        }
    }
}
