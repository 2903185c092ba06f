/*
 * Settings panel with toggles for kill switch, startup and auto-connect, a protocol choice with
 * scramble, and a button that downloads an update. getObjects must run before any handler, because
 * the handlers use the SDK monitor and main window it stores; LoadConfiguration then copies stored
 * settings into the controls. Each toggle handler writes its change to stored settings through
 * Utils, and the kill switch and protocol handlers also update the monitor. The update button
 * downloads an installer named after the latest version into the current directory, and the
 * completion handler launches it with msiexec and then ends this process.
 */
using Microsoft.Win32;
using RalraNex.Custom_Control;
using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RalraNex
{
    /// <summary>
    /// Lógica de interacción para ProtocolsControl.xaml
    /// </summary>
    public partial class ProtocolsControl
    {
        private VPNWindow vpnmainwindow;
        private SDKMonitor sdkMonitor;

        private DoubleAnimation da = new DoubleAnimation();
        private RotateTransform rt = new RotateTransform();

        /// <summary>
        /// These are defaults until LoadConfiguration overwrites them from stored settings.
        /// </summary>
        public ProtocolsControl()
        {
            InitializeComponent();
            killswitch.Toggled1 = true;
            startup.Toggled1 = false;
        }

        public void getObjects(SDKMonitor sdk, VPNWindow main)
        {
            vpnmainwindow = main;
            sdkMonitor = sdk;

            // Copied only once, so later changes to the main window's update image are not
            // mirrored here.
            UpdateMessage.Visibility = main.updateImage.Visibility;
        }

        public void SpinnerAnimation(bool animate)
        {
            da.From = 0;
            da.To = 360;
            da.Duration = new Duration(TimeSpan.FromSeconds(1));
            da.RepeatBehavior = RepeatBehavior.Forever;

            btnUpdateSpinner.RenderTransform = rt;
            btnUpdateSpinner.RenderTransformOrigin = new Point(0.5, 0.5);

            if (animate)
            {
                // Begin the animation (Spinning/rotation).
                rt.BeginAnimation(RotateTransform.AngleProperty, da);
            }
            else
            {
                // Stop the animation (Spinning/rotation).
                rt.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }

        /// <summary>
        /// Turning the kill switch off also clears the stored LAN-block setting. The monitor's
        /// AllowOnlyVPNConnectivity always follows Toggled1.
        /// </summary>
        private void killswitch_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Utils.SaveKillSwitchConfiguration(killswitch.Toggled1);

            if (!killswitch.Toggled1)
            {
                Utils.SaveBlockLANConfiguration(false);
                Utils.MixpanelNotification.SendNotification("Settings - Killswitch_OFF");
            }
            else
            {
                Utils.MixpanelNotification.SendNotification("Settings - Killswitch_ON");
            }

            sdkMonitor.WlvpnSdkManager.AllowOnlyVPNConnectivity = killswitch.Toggled1;
        }

        private void startup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Utils.SaveStartupConfiguration(startup.Toggled1);

            if (startup.Toggled1)
            {
                Utils.MixpanelNotification.SendNotification("Settings - Startup_ON");
            }
            else
            {
                Utils.MixpanelNotification.SendNotification("Settings - Startup_OFF");
            }

        }

        private void autoconnect_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            Utils.SaveAutoConnectConfiguration(autoconnect.Toggled1);

        }

        /// <summary>
        /// Stores IKEv2 with an empty OpenVPN type and scramble off, then disables the OpenVPN
        /// options. Setting scramble.IsChecked in code does not raise scramble_Click, since Click
        /// comes from user input, so scramble is written only once.
        /// </summary>
        private void IKEv2_Checked(object sender, RoutedEventArgs e)
        {
            Utils.SaveProtocol("IKEv2");
            Utils.SaveOpenVpnType("");
            Utils.SaveScrambleConfiguration(false);

            TCP.IsChecked = false;
            UDP.IsChecked = false;

            sdkMonitor.SetProtocol(1, null);

            OpenVPNOptions.IsEnabled = false;
            OpenVPNOptions.Opacity = 0.4;
            scramble.IsChecked = false;
            Utils.MixpanelNotification.SendNotification("Settings - IKEv2");

        }

        /// <summary>
        /// A missing or empty stored type, or "TCP" in any letter case, selects TCP; anything else
        /// selects UDP. Checking that radio raises its handler, which can switch back to IKEv2 when
        /// the TAP driver is missing. The OpenVPN options are enabled only when the driver is
        /// present.
        /// </summary>
        private void OpenVPN_Checked(object sender, RoutedEventArgs e)
        {
            Utils.SaveProtocol("OpenVPN");

            if (String.IsNullOrEmpty(Utils.AppSettingsHelper.GetValue("protocolType")) || Utils.AppSettingsHelper.GetValue("protocolType").ToUpper().Equals("TCP"))
            {
                TCP.IsChecked = true;
            }
            else
            {
                UDP.IsChecked = true;
            }

            if (!(sdkMonitor.CheckTapDriverInstalled()))
            {
                OpenVPNOptions.IsEnabled = false;
                OpenVPNOptions.Opacity = 0.4;
            }
            else
            {
                OpenVPNOptions.IsEnabled = true;
                OpenVPNOptions.Opacity = 1;
            }
        }

        /// <summary>
        /// The driver is checked again after the main window's VerifyTypeDriver call. If it is
        /// still missing, checking IKEv2 runs IKEv2_Checked, which stores IKEv2 and disables the
        /// options, and nothing is saved for TCP.
        /// </summary>
        private void TCP_Checked(object sender, RoutedEventArgs e)
        {
            vpnmainwindow.VerifyTypeDriver();
            if (!(sdkMonitor.CheckTapDriverInstalled()))
            {
                IKEv2.IsChecked = true;
            }
            else
            {
                Utils.SaveOpenVpnType("TCP");
                sdkMonitor.SetProtocol(2, "tcp");
                Utils.MixpanelNotification.SendNotification("Settings - TCP");
            }
        }

        /// <summary>
        /// Mirrors TCP_Checked, with UDP as the type stored and sent to the monitor.
        /// </summary>
        private void UDP_Checked(object sender, RoutedEventArgs e)
        {
            vpnmainwindow.VerifyTypeDriver();
            if (!(sdkMonitor.CheckTapDriverInstalled()))
            {
                IKEv2.IsChecked = true;
            }
            else
            {
                Utils.SaveOpenVpnType("UDP");
                sdkMonitor.SetProtocol(2, "udp");
                Utils.MixpanelNotification.SendNotification("Settings - UDP");
            }
        }

        private void LANBlock_Click(object sender, RoutedEventArgs e)
        {

        }

        private void scramble_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool whose ToString gives "True" only for true, so both
            // false and null take the off branch.
            if (scramble.IsChecked.ToString().Equals("True"))
            {
                Utils.SaveScrambleConfiguration(true);
                Utils.MixpanelNotification.SendNotification("Settings - Scramble_ON");
            }
            else
            {
                Utils.SaveScrambleConfiguration(false);
                Utils.MixpanelNotification.SendNotification("Settings - Scramble_OFF");
            }

        }

        /// <summary>
        /// Each flag is on only for the exact stored value "1". Any protocol other than "IKEv2"
        /// selects OpenVPN, and here only an exact "TCP" selects TCP. Checking a radio raises its
        /// Checked handler, so loading also saves settings and pushes the protocol to the monitor;
        /// this is why getObjects must have run first.
        /// </summary>
        public void LoadConfiguration()
        {

            if (Utils.AppSettingsHelper.GetValue("KillSwitch").Equals("1"))
            {
                killswitch.Toggled1 = true;
            }
            else
            {
                killswitch.Toggled1 = false;
            }

            if (Utils.AppSettingsHelper.GetValue("Startup").Equals("1"))
            {
                startup.Toggled1 = true;
            }
            else
            {
                startup.Toggled1 = false;
            }

            if (Utils.AppSettingsHelper.GetValue("AutoConnect").Equals("1"))
            {
                autoconnect.Toggled1 = true;
            }
            else
            {
                autoconnect.Toggled1 = false;
            }

            if (Utils.AppSettingsHelper.GetValue("protocol").Equals("IKEv2"))
            {
                IKEv2.IsChecked = true;
            }
            else
            {
                OpenVPN.IsChecked = true;

                if (Utils.AppSettingsHelper.GetValue("protocolType").Equals("TCP"))
                {
                    TCP.IsChecked = true;
                }
                else
                {
                    UDP.IsChecked = true;
                }
            }

            if (Utils.AppSettingsHelper.GetValue("scramble").Equals("1"))
            {
                scramble.IsChecked = true;
            }
            else
            {
                scramble.IsChecked = false;
            }

            killswitch.Dot_InitializeState();
            startup.Dot_InitializeState();
            autoconnect.Dot_InitializeState();
        }

        public void InstallTapDriver(object sender, MouseButtonEventArgs e)
        {
            InstallMessage newMessage = new InstallMessage(sdkMonitor);
            this.Opacity = .5;
            newMessage.ShowDialog();
            this.Opacity = 1;
        }

        /// <summary>
        /// Set by btnUpdateVersion_Click and read by ExecuteInstaller. Both build the same relative
        /// file name from it: for version V, RalraNex-Install-V.msi in the current directory.
        /// </summary>
        string version = "";

        /// <summary>
        /// Fetches the latest version and shows the spinner in place of the button text; the
        /// download starts only when a non-empty version string comes back. DownloadFileAsync
        /// returns at once, so the catch sees only errors raised while starting the download.
        /// </summary>
        private void btnUpdateVersion_Click(object sender, RoutedEventArgs e)
        {
            WebClient c = new WebClient();
            version = Utils.Api.GetLatestVersionNumber();
            SpinnerAnimation(true);
            btnUpdateSpinner.Visibility = Visibility.Visible;
            TextBlock buttonText = (TextBlock)btnUpdateVersion.Template.FindName("btnText", btnUpdateVersion);
            buttonText.Visibility = Visibility.Hidden;

            if (!string.IsNullOrEmpty(version))
            {
                try
                {
                    c.DownloadFileAsync(new Uri(Utils.Api.GetLatestVersionLink()), "RalraNex-Install-" + version + ".msi");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error downloading updated version file: " + ex.Message);
                    var VersionUpdateError = new VersionUpdateError();
                    VersionUpdateError.GetErrorMessage("There has been an error downloading the update installer, please try again.");
                    VersionUpdateError.ShowDialog();
                    BugsnagNotification.SendNotification("[Update Now] - There was an error downloading the file version: " + version + " - Error: " + ex.Message);
                }
            }

            c.DownloadFileCompleted += new AsyncCompletedEventHandler(WebClient_DownloadFileCompleted);
        }

        /// <summary>
        /// Restores the button text and stops the spinner before handing over to the installer.
        /// </summary>
        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            btnUpdateSpinner.Visibility = Visibility.Hidden;
            TextBlock buttonText = (TextBlock)btnUpdateVersion.Template.FindName("btnText", btnUpdateVersion);
            buttonText.Visibility = Visibility.Visible;

            SpinnerAnimation(false);
            ExecuteInstaller();
        }

        /// <summary>
        /// msiexec runs in the current directory, so the relative file name resolves to where the
        /// download was saved. Quotes are stripped from the version so the path stays a single
        /// quoted argument. After a successful start, this process is killed at once and no closing
        /// handlers run; if the start throws, the error is shown and reported instead and the app
        /// keeps running.
        /// </summary>
        private void ExecuteInstaller()
        {
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process
                {
                    StartInfo =
                    {
                        FileName = "msiexec",
                        WorkingDirectory = System.IO.Directory.GetCurrentDirectory(),
                        Arguments = " /norestart /i \"RalraNex-Install-" + version.Replace("\"", "") + ".msi\""
                    }
                };

                process.Start();
                System.Diagnostics.Process.GetCurrentProcess().Kill(); //Kills the "main program".
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Executing updated version error: " + e.Message);
                var VersionUpdateError = new VersionUpdateError();
                VersionUpdateError.GetErrorMessage("There has been an error launching the update installer, please try again.");
                VersionUpdateError.ShowDialog();
                BugsnagNotification.SendNotification("[ExecuteInstaller - Update] - There was an error executing the installer the file RalraNex-Install-" + version + ".msi - Error: " + e.Message);
            }
        }
    }
}
