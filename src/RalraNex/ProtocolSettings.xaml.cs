/*
 * Window for choosing IKEv2, OpenVPN over TCP or OpenVPN over UDP, with a scramble toggle and a
 * connect button. The caller must pass in the SDK monitor through GetSdkManager and the main
 * window through GetMainPanel before the window loads, because loading, the radio handlers and the
 * connect button all call into the monitor. Each radio handler unchecks the other two and saves
 * the choice through SaveSettings, which packs the current control state into a three-slot array;
 * it then tells the monitor which protocol to use. Leaving through the back arrow re-shows the
 * main window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using RalraNex.Custom_Control;
using RestSharp;

namespace RalraNex
{
    /// <summary>
    /// Lógica de interacción para ProtocolSettings.xaml
    /// </summary>
    public partial class ProtocolSettings
    {
        /// <summary>
        /// Slots are [0] protocol name, [1] OpenVPN transport or empty, and [2] scramble flag "1"
        /// or "0". ProtocolInfo refills this array before every save, so the same array is reused.
        /// </summary>
        private readonly string[] _protocolInfo = new string[3];
        private VPNWindow _vpnWindow;
        private SDKMonitor _sdkManager;
        private readonly DoubleAnimation _da = new DoubleAnimation();
        private readonly RotateTransform _rt = new RotateTransform();
        /// <summary>
        /// Stays true unless goBackMainPanel clears it. Window_Closing re-shows the main window
        /// only when it is false, so closing by any other route leaves the main window hidden.
        /// </summary>
        private bool _close = true;

        public ProtocolSettings()
        {
            InitializeComponent();
            // _sdkManager has not been assigned at this point, so Window_Loaded sets the
            // DataContext again after GetSdkManager has run.
            this.DataContext = _sdkManager;
        }

        public void GetSdkManager(SDKMonitor sdk)
        {
            _sdkManager = sdk;
        }

        public void GetMainPanel(VPNWindow mainvpn)
        {
            _vpnWindow = mainvpn;
        }

        #region Protocols Button Events

        /// <summary>
        /// IKEv2 has no scramble option, so scramble is cleared and disabled and the lines are
        /// dimmed to 0.5 before saving. The monitor receives 1 and no transport string.
        /// </summary>
        private void IKEv2_Checked(object sender, RoutedEventArgs e)
        {
            TCP.IsChecked = false;
            UDP.IsChecked = false;
            scramble.IsEnabled = false;
            scramble.IsChecked = false;
            line1.Opacity = 0.5;
            line2.Opacity = 0.5;
            line3.Opacity = 0.5;

            _protocolInfo[2] = Convert.ToBoolean(scramble.IsChecked) ? "1" : "0";
            SaveSettings();
            Utils.MixpanelNotification.SendNotification("ProtocolsWindow - IKEv2");
            _sdkManager.SetProtocol(1, null);

        }

        /// <summary>
        /// Scramble is re-enabled but keeps its checked state, so SaveSettings stores whatever it
        /// was. VerifyTypeDriver runs first and can block on the install dialog before the save and
        /// the protocol change.
        /// </summary>
        private void TCP_Checked(object sender, RoutedEventArgs e)
        {
            IKEv2.IsChecked = false;
            UDP.IsChecked = false;
            scramble.IsEnabled = true;
            line1.Opacity = 0.8;
            line2.Opacity = 0.8;
            line3.Opacity = 0.8;

            VerifyTypeDriver();

            SaveSettings();
            Utils.MixpanelNotification.SendNotification("ProtocolsWindow - TCP");
            _sdkManager.SetProtocol(2, "tcp");
        }

        /// <summary>
        /// Same as TCP_Checked, except the driver check comes after the save, so UDP is already
        /// stored while the install dialog is open.
        /// </summary>
        private void UDP_Checked(object sender, RoutedEventArgs e)
        {
            IKEv2.IsChecked = false;
            TCP.IsChecked = false;
            line1.Opacity = 0.8;
            line2.Opacity = 0.8;
            line3.Opacity = 0.8;
            scramble.IsEnabled = true;
            SaveSettings();

            Utils.MixpanelNotification.SendNotification("ProtocolsWindow - UDP");

            VerifyTypeDriver();

            _sdkManager.SetProtocol(2, "udp");
        }

        /// <summary>
        /// Only the monitor is told here. The stored scramble flag changes on the next SaveSettings
        /// call.
        /// </summary>
        private void scramble_Click(object sender, RoutedEventArgs e)
        {

            if (Convert.ToBoolean(scramble.IsChecked))
            {
                _sdkManager.SetScramble(true);
                Utils.MixpanelNotification.SendNotification("ProtocolsWindow - ScrambleOn");
            }
            else
            {
                Utils.MixpanelNotification.SendNotification("ProtocolsWindow - ScrambleOff");
                _sdkManager.SetScramble(false);
            }
        }

        /// <summary>
        /// Scramble is loaded first because checking TCP or UDP raises that radio's Checked
        /// handler, and its save reads scramble.IsChecked. A stored protocol other than IKEv2 or
        /// OpenVPN leaves all three radios unchanged. Any exception stops further loading and is
        /// reported to Bugsnag.
        /// </summary>
        private void SetInitValues()
        {
            try
            {

                scramble.IsChecked = Utils.AppSettingsHelper.GetValue("scramble").Equals("1");

                if (Utils.AppSettingsHelper.GetValue("protocol").Equals("IKEv2"))
                {
                    TCP.IsChecked = false;
                    UDP.IsChecked = false;
                    IKEv2.IsChecked = true;

                }
                else if (Utils.AppSettingsHelper.GetValue("protocol").Equals("OpenVPN"))
                {
                    IKEv2.IsChecked = false;

                    if (Utils.AppSettingsHelper.GetValue("protocolType").Equals("TCP"))
                    {
                        UDP.IsChecked = false;
                        TCP.IsChecked = true;
                    }
                    else
                    {
                        UDP.IsChecked = true;
                        TCP.IsChecked = false;
                    }
                }
            }
            catch (Exception e)
            {
                BugsnagNotification.SendNotification("[ProtocolSettings SetInitValues] "+e.Message);
            }

        }

        /// <summary>
        /// With TCP checked and scramble off, this gives {"OpenVPN","TCP","0"}; with IKEv2 it gives
        /// {"IKEv2","","0"}. Anything other than TCP, including no radio checked at all, counts as
        /// UDP.
        /// </summary>
        private string[] ProtocolInfo()
        {

            _protocolInfo[2] = Convert.ToBoolean(scramble.IsChecked) ? "1" : "0";

            if (Convert.ToBoolean(IKEv2.IsChecked))
            {
                _protocolInfo[0] = "IKEv2";
                _protocolInfo[1] = "";
            }
            else
            {
                _protocolInfo[0] = "OpenVPN";

                _protocolInfo[1] = Convert.ToBoolean(TCP.IsChecked) ? "TCP" : "UDP";
            }

            return _protocolInfo;
        }

        #endregion

        #region Windows Actions

        private void backarrow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            goBackMainPanel();
        }

        /// <summary>
        /// _close is cleared before Close so that Window_Closing restores the main window.
        /// </summary>
        public void goBackMainPanel()
        {
            _close = false;
            this.Close();
        }

        #endregion

        public void SaveSettings()
        {
            Utils.Api.SaveProtocol(ProtocolInfo());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = _sdkManager;
            SetInitValues();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_close)
            {
                _vpnWindow.ActivateRadioButtons();
                _vpnWindow.Show();
            }

        }

        /// <summary>
        /// Nothing happens while the monitor is connecting. IKEv2 connects at once. OpenVPN
        /// connects only when the TAP driver is present; otherwise the install dialog is shown and
        /// no connection is attempted. A null IKEv2 state takes the OpenVPN path, and both connect
        /// paths register this window with the monitor first.
        /// </summary>
        private void btnConnect_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_sdkManager.WlvpnSdkManager.IsConnecting)
            {
                if (IKEv2.IsChecked != null && (bool)IKEv2.IsChecked)
                {

                    _sdkManager.GetProtocolWindow(this);

                    Utils.MixpanelNotification.SendConnectNotification("ConnectProtocols");
                    _sdkManager.ConnectToVPN(_sdkManager.WlvpnLocation);
                }
                else
                {
                    if (_sdkManager.CheckTapDriverInstalled())
                    {
                        _sdkManager.GetProtocolWindow(this);

                        Utils.MixpanelNotification.SendConnectNotification("ProtocolsWindow - Connect");

                        _sdkManager.ConnectToVPN(_sdkManager.WlvpnLocation);
                    }
                    else
                    {
                        InstallMessage newMessage = new InstallMessage(_sdkManager);
                        // ShowDialog blocks until the dialog closes, so the window stays dimmed
                        // exactly while the dialog is open.
                        this.Opacity = .5;
                        newMessage.ShowDialog();
                        this.Opacity = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the spinner one full turn per second, forever, about its centre (origin 0.5, 0.5).
        /// Passing null to BeginAnimation removes the animation, and the angle falls back to its
        /// base value.
        /// </summary>
        public void SpinnerAnimation(bool animate)
        {
            _da.From = 0;
            _da.To = 360;
            _da.Duration = new Duration(TimeSpan.FromSeconds(1));
            _da.RepeatBehavior = RepeatBehavior.Forever;

            spinner.RenderTransform = _rt;
            spinner.RenderTransformOrigin = new Point(0.5, 0.5);

            if (animate)
            {
                // Begin the animation (Spinning/rotation).
                _rt.BeginAnimation(RotateTransform.AngleProperty, _da);
            }
            else
            {
                // Stop the animation (Spinning/rotation).
                _rt.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }

        /// <summary>
        /// Only shows the prompt; it neither changes the selected protocol nor saves anything.
        /// </summary>
        public void VerifyTypeDriver()
        {
            if (!(_sdkManager.CheckTapDriverInstalled()))
            {
                InstallMessage newMessage = new InstallMessage(_sdkManager);
                this.Opacity = .5;
                newMessage.ShowDialog();
                this.Opacity = 1;
            }
        }

        /// <summary>
        /// Opens the install dialog whether or not the driver is present, unlike VerifyTypeDriver.
        /// </summary>
        public void InstallTapDriver(object sender, MouseButtonEventArgs e)
        {
            InstallMessage newMessage = new InstallMessage(_sdkManager);
            this.Opacity = .5;
            newMessage.ShowDialog();
            this.Opacity = 1;
        }
    }
}
