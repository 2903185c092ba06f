/*
 * Drives the compact VPN panel: clicks on the connect button, protocol radio buttons, gear menu
 * and notification bell become calls on the SDK monitor or the expanded window, and icons,
 * spinners and brushes are kept in step with connection state. Most decisions read string values
 * by key from Utils.AppSettingsHelper, such as IUnderstand, protocol, LastVersionCheck and
 * NotificationsFetched. SdkObject and VpnExpandedWindow must be assigned before Initialize and the
 * handlers run, because they are used without null checks. Each time the window becomes visible it
 * runs a daily version check, a daily notification fetch and, when allowed, a locations refresh.
 * Navigation shows another window and hides this one.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Bugsnag;
using FastVPN;
using Microsoft.Win32;
using RalraNex.Services.Persistence;
using RalraNex.UI;

namespace RalraNex
{
    public partial class VPNWindow
    {
        public MainWindow MainWindow;
        /// <summary>
        /// Replaced by a new notification view on each calendar-day fetch in
        /// Window_IsVisibleChanged and on each bell click; the LastNotificationId setting is read
        /// just before and just after the fetch-time construction.
        /// </summary>
        private NotificationCenterCollapseView _notificationCenterCollapseView;
        /// <summary>
        /// Chooses which network icon NetworkInfoShow toggles: 0 selects defaultnetwork, 1 selects
        /// networkwifi, and any other value selects networkethernet.
        /// </summary>
        private int _networkType;

        /// <summary>
        /// One 0-to-360 degree, one-second, forever-repeating rotation; SpinnerAnimation and
        /// AnimateLoadingSpinner both set these same properties again before use.
        /// </summary>
        private readonly DoubleAnimation _doubleAnimation = new DoubleAnimation();
        /// <summary>
        /// One transform shared by spinner, locationImage and loadingspinner once the animation
        /// methods have run, so starting or stopping rotation in either method affects every
        /// element bound to it.
        /// </summary>
        private readonly RotateTransform _rotateTransform = new RotateTransform();

        private int _clicks;
        private bool _isFirstAfterClosing;
        private readonly object _lockObject = new object();

        private string _networkTypeName = string.Empty;

        /// <summary>
        /// Built in Initialize and again in SetBeforeConnect; ShowDialogBeforeConnect dereferences
        /// it, so one of those must run before the first-time connect prompt can appear.
        /// </summary>
        private IBeforeConnectWindowWrapper _beforeConnectWindowWrapper;

        /// <summary>
        /// Assigned from outside; the connect, protocol, quit, hover and visibility handlers all
        /// dereference it directly.
        /// </summary>
        public SDKMonitor SdkObject { get; set; }
        /// <summary>
        /// The larger window this one swaps with: navigation methods show it and then hide this
        /// window.
        /// </summary>
        public VPNWindowExpanded VpnExpandedWindow;
        public bool HasNotifications = false;

        public VPNWindow()
        {
            InitializeComponent();
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Hands this window to WindowHeader, then builds the before-connect wrapper from whatever
        /// VpnExpandedWindow holds at this moment; reassigning VpnExpandedWindow later does not
        /// reach the wrapper unless SetBeforeConnect runs.
        /// </summary>
        public async void Initialize()
        {
            WindowHeader.GetParent(this);
            _beforeConnectWindowWrapper = new BeforeConnectWindowWrapper(VpnExpandedWindow);
        }

        /// <summary>
        /// Acts only when ClickCount is 1, so the second press of a double click is ignored. The
        /// button caption drives the action: "Disconnect" tears the session down; any other caption
        /// starts a connection unless one is already in progress.
        /// </summary>
        private async void Connect_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                if (Connect.Content.Equals("Disconnect"))
                {
                    await SdkObject.DisconnectVPN();
                    Utils.MixpanelNotification.SendNotification("MainPanel - Disconnect");
                }
                else if (!SdkObject.WlvpnSdkManager.IsConnecting)
                {
                    // While the IUnderstand setting still holds "0", the acknowledgement dialog is
                    // shown instead and no connection is started on this path.
                    if (Utils.AppSettingsHelper.GetValue("IUnderstand").Equals("0")) // It's the first time you connect
                    {
                        ShowBeforeConnect();
                    }
                    else
                    {
                        // The analytics event is sent only when a network is reported available,
                        // but the connection attempt below runs either way.
                        if (NetworkInterface.GetIsNetworkAvailable())
                        {
                            Utils.MixpanelNotification.SendConnectNotification("MainPanel - Connect");
                        }

                        SdkObject.ConnectToVPN(SdkObject.WlvpnLocation);
                        // The best-available flag is saved as soon as ConnectToVPN returns:
                        // location Id "bestavailable" stores "1", any other location Id stores
                        // "0".
                        if (SdkObject.WlvpnLocation.Id == "bestavailable")
                        {
                            Utils.Api.SetIsBestAvailable("1");
                        }
                        else
                        {
                            Utils.Api.SetIsBestAvailable("0");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same outcome as ShowDialogBeforeConnect; both rely on _beforeConnectWindowWrapper having
        /// been created.
        /// </summary>
        public void ShowBeforeConnect()
        {
            ShowDialogBeforeConnect();
        }

        public void ShowDialogBeforeConnect()
        {
            _beforeConnectWindowWrapper.ShowDialog();
        }

        /// <summary>
        /// Rebuilds the wrapper from the current VpnExpandedWindow field, picking up a window
        /// assigned after Initialize.
        /// </summary>
        public void SetBeforeConnect(VPNWindowExpanded expanded)
        {
            _beforeConnectWindowWrapper = new BeforeConnectWindowWrapper(VpnExpandedWindow);
        }

        /// <summary>
        /// Toggles the connecting look of the location badge. With animate true, spinner and
        /// locationImage both rotate through the shared transform and the badge shows the orange
        /// spinner image; with false, rotation stops and the badge shows a flag again.
        /// </summary>
        public void SpinnerAnimation(bool animate)
        {
            _doubleAnimation.From = 0;
            _doubleAnimation.To = 360;
            _doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
            _doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;

            spinner.RenderTransform = _rotateTransform;
            // Origin (.5, .5) rotates around the element's centre instead of its top-left corner.
            spinner.RenderTransformOrigin = new Point(.5, .5);

            if (animate)
            {
                _rotateTransform.BeginAnimation(RotateTransform.AngleProperty, _doubleAnimation);
                locationImage.Source = new BitmapImage(new System.Uri("/Assets/spinnerorange.png", System.UriKind.Relative));
                locationImage.RenderTransform = _rotateTransform;
                locationImage.RenderTransformOrigin = new Point(.5, .5);
            }
            else
            {
                // Passing null removes the animation from AngleProperty, so the angle returns to
                // its unanimated value for every element sharing _rotateTransform, including
                // loadingspinner.
                _rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
                var path = "/Resources/Flags/";

                // Flag file name: the best-available location uses its Id, giving
                // /Resources/Flags/bestavailable.png; any other uses its lower-cased country code,
                // so "DE" gives /Resources/Flags/de.png.
                if (SdkObject.WlvpnLocation.Id == "bestavailable")
                {
                    path += $"{SdkObject.WlvpnLocation.Id}.png";
                }
                else
                {
                    path += $"{SdkObject.WlvpnLocation.CountryCode.ToLower()}.png";
                }
                locationImage.Source = new BitmapImage(new System.Uri(path, System.UriKind.Relative));
            }
        }

        /// <summary>
        /// Applies one visibility to the network type and description labels and to just one of the
        /// three network icons chosen by _networkType; the other two icons are left as they are.
        /// </summary>
        public void NetworkInfoShow(Visibility status)
        {
            NetworkType.Visibility = status;
            NetworkDescription.Visibility = status;
            if (_networkType == 0)
            {
                defaultnetwork.Visibility = status;
            }
            else if (_networkType == 1)
            {
                networkwifi.Visibility = status;
            }
            else
            {
                networkethernet.Visibility = status;
            }
        }

        /// <summary>
        /// Clearing LastVersionCheck sends the next showing of the window down the empty branch of
        /// Window_IsVisibleChanged, which records a fresh check time instead of comparing hours.
        /// Failures are reported and swallowed so quitting continues.
        /// </summary>
        private void UpdateVersionCheckOnQuit()
        {
            try
            {
                Utils.AppSettingsHelper.SetValue("LastVersionCheck", string.Empty);
            }
            catch (Exception ex)
            {
                BugsnagNotification.SendNotification("Error saving Version Check Time on Quit: " + ex.Message);
                Console.WriteLine("Error saving Version Check Time on Quit: " + ex.Message);
            }
        }

        /// <summary>
        /// Toggles the favorites panel; the list is reloaded each time the panel opens, not when it
        /// closes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (FavoritesControl.Visibility == Visibility.Visible)
            {
                FavoritesControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                FavoritesControl.Visibility = Visibility.Visible;
                FavoritesControl.LoadFavoritesList();
            }
        }

        /// <summary>
        /// Fires on both showing and hiding of the gray overlay; only the Collapsed state brings
        /// the network info back, while Hidden leaves it as it is.
        /// </summary>
        private void vpnGrayRectangle_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(vpnGrayRectangle.Visibility == Visibility.Collapsed)
            {
                NetworkInfoShow(Visibility.Visible);
            }
        }

        /// <summary>
        /// Same rotation setup as SpinnerAnimation but bound to loadingspinner; because the
        /// transform is shared, calling this with false also stops spinner and locationImage
        /// rotating.
        /// </summary>
        public void AnimateLoadingSpinner(bool animate)
        {
            _doubleAnimation.From = 0;
            _doubleAnimation.To = 360;
            _doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(1));
            _doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;

            loadingspinner.RenderTransform = _rotateTransform;
            loadingspinner.RenderTransformOrigin = new Point(.5, .5);

            if (animate)
            {
                _rotateTransform.BeginAnimation(RotateTransform.AngleProperty, _doubleAnimation);
            }
            else
            {
                _rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }

        /// <summary>
        /// Pulses ReconnectingBlink's opacity from 1 down to .25 and back, 1.5 seconds each way
        /// with quartic easing, repeating forever.
        /// </summary>
        public void ReconnectingAnimation()
        {
            var doubleAnimationA = new DoubleAnimation
            {
                Duration = TimeSpan.FromSeconds(1.5),
                From = 1,
                To = .25,
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new QuarticEase()
            };

            ReconnectingBlink.BeginAnimation(OpacityProperty, doubleAnimationA);
            if (spinner.Visibility == Visibility.Collapsed)
            {
                doubleAnimationA.BeginAnimation(OpacityProperty, null);
            }
        }

        /// <summary>
        /// Hides favorites, anchors the gear icon's context menu to gearicon, then opens Menu.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FavoritesControl.Visibility = Visibility.Hidden;
            gearicon.ContextMenu.PlacementTarget = gearicon;
            Menu.IsOpen = true;
        }

        /// <summary>
        /// Opens the expanded window on menu option 2. The locations side menu is re-enabled only
        /// when ButtonEnable is set; otherwise it keeps its current state, which GoToExpanded may
        /// have turned off.
        /// </summary>
        private void SetSettings(object sender, RoutedEventArgs e)
        {
            FavoritesControl.Visibility = Visibility.Hidden;
            if (SdkObject.ButtonEnable)
            {
                VpnExpandedWindow.ExpandedSideMenu.LocationsSideMenu.IsEnabled = true;
            }
            VpnExpandedWindow.ExpandedSideMenu.SetMenuOption(2);
            VpnExpandedWindow.Show();
            Hide();
        }

        private void SetGearIcon(object sender, RoutedEventArgs e)
        {
            if (Menu.IsOpen)
            {
                gearicon.Opacity = 1.0;
            }
            else
            {
                gearicon.Opacity = 1.0;
            }
        }

        /// <summary>
        /// Maps 1, 2 and 3 to the Tos, PrivacyPolicy and CustomerSupport settings and opens that
        /// value through the shell; any other number does nothing. UseShellExecute must be true for
        /// a URL to open in the default browser rather than be run as an executable.
        /// </summary>
        private void OpenBrowserLinks(int link)
        {
            switch (link)
            {
                case 1:
                    Process.Start(new ProcessStartInfo(Utils.AppSettingsHelper.GetValue("Tos")) { UseShellExecute = true });
                    break;

                case 2:
                    Process.Start(new ProcessStartInfo(Utils.AppSettingsHelper.GetValue("PrivacyPolicy")) { UseShellExecute = true });
                    break;

                case 3:
                    Process.Start(new ProcessStartInfo(Utils.AppSettingsHelper.GetValue("CustomerSupport")) { UseShellExecute = true });
                    break;
            }

            return;
        }

        /// <summary>
        /// Dims the settings item to 0.4 opacity while disabled and restores full opacity when
        /// enabled.
        /// </summary>
        public void EnableProtocolMenu(bool status)
        {
           SettingsItem.IsEnabled = status;

            if (status)
            {
                SettingsItem.Opacity = 1.0;
            }
            else
            {
                SettingsItem.Opacity = 0.4;
            }
        }

        public void EnableDisableProtocolsButton(bool status)
        {
            protocolsButton.IsEnabled = status;
        }

        /// <summary>
        /// A protocolPanel value of "0" shows the simple protocol chooser; any other value,
        /// including an empty one, shows the full list.
        /// </summary>
        public void SetProtocolView()
        {
            if (Utils.AppSettingsHelper.GetValue("protocolPanel").Equals("0"))
            {
                AllProtocol.Visibility = Visibility.Hidden;
                SimpleProtocol.Visibility = Visibility.Visible;
            }
            else
            {
                SimpleProtocol.Visibility = Visibility.Hidden;
                AllProtocol.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Selects the radio button matching saved settings, case-insensitively: "ikev2" picks
        /// IKEv2; any other protocol falls back to IKEv2 when the TAP driver check fails, otherwise
        /// protocolType "tcp" picks TCP and anything else UDP. Setting IsChecked to true raises
        /// that button's Checked handler when it was not already checked.
        /// </summary>
        public void ActivateRadioButtons()
        {
            if (Utils.AppSettingsHelper.GetValue("protocol").ToLower().Equals("ikev2"))
            {
                IKEv2RadioButton.IsChecked = true;
            }
            else
            {
                if (!SdkObject.CheckTapDriverInstalled())
                {
                    IKEv2RadioButton.IsChecked = true;
                }
                else
                {
                    if (Utils.AppSettingsHelper.GetValue("protocolType").ToLower().Equals("tcp"))
                    {
                        TCPRadioButton.IsChecked = true;
                    }
                    else
                    {
                        UDPRadioButton.IsChecked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the choice to the SDK, then saves it as a three-item array: protocol name,
        /// transport (empty for IKEv2) and null.
        /// </summary>
        private void IKEv2RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            SdkObject.SetProtocol(1, null);
            Utils.Api.SaveProtocol(new[] { "IKEv2", "", null });
        }

        /// <summary>
        /// VerifyTypeDriver may show the install dialog first; the driver is checked again
        /// afterwards, and if it is still missing the selection moves to IKEv2, whose Checked
        /// handler then applies and saves IKEv2 instead of TCP.
        /// </summary>
        private void TCPRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            VerifyTypeDriver();
            if (!SdkObject.CheckTapDriverInstalled())
            {
                IKEv2RadioButton.IsChecked = true;
            }
            else
            {
                SdkObject.SetProtocol(2, "tcp");
                Utils.Api.SaveProtocol(new[] { "OpenVPN", "TCP", null });
            }
        }

        /// <summary>
        /// Same flow as the TCP handler, with transport "udp" and the "UDP" label.
        /// </summary>
        private void UDPRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            VerifyTypeDriver();
            if (!SdkObject.CheckTapDriverInstalled())
            {
                IKEv2RadioButton.IsChecked = true;
            }
            else
            {
                SdkObject.SetProtocol(2, "udp");
                Utils.Api.SaveProtocol(new[] { "OpenVPN", "UDP", null });
            }
        }

        /// <summary>
        /// When the TAP driver check fails, dims this window to half opacity and shows the install
        /// dialog; ShowDialog blocks until that dialog closes, after which full opacity is
        /// restored.
        /// </summary>
        public void VerifyTypeDriver()
        {
            if (!SdkObject.CheckTapDriverInstalled())
            {
                InstallMessage installMessage = new InstallMessage(SdkObject);
                Opacity = 0.5;

                installMessage.ShowDialog();
                Opacity = 1;
            }
        }

        /// <summary>
        /// Creates a new Settings window on each call, passing the SDK and this window, then hides
        /// this one.
        /// </summary>
        private void ShowDetailProtocolWindow(object sender, RoutedEventArgs e)
        {
            Utils.MixpanelNotification.SendNotification("Settings Window");
            Settings detailedProtocol = new Settings(SdkObject, this);
            detailedProtocol.Show();
            Hide();
        }

        /// <summary>
        /// Hides the network labels and the icon chosen by _networkType, then reveals the error
        /// panel.
        /// </summary>
        public void VPNError()
        {
            NetworkInfoShow(Visibility.Collapsed);
            ErrorVPN.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Opens the support link directly, without the analytics event that the menu item sends.
        /// </summary>
        private void CustomerSupport(object sender, MouseButtonEventArgs e)
        {
            OpenBrowserLinks(3);
        }

        private void MenuItem_CustomerSupport(object sender, RoutedEventArgs e)
        {
            Utils.MixpanelNotification.SendNotification("Main Panel - Customer Support");
            OpenBrowserLinks(3);
        }

        private void MenuItem_Tos(object sender, RoutedEventArgs e)
        {
            Utils.MixpanelNotification.SendNotification("Main Panel - Settings ToS");
            OpenBrowserLinks(1);
        }

        private void MenuItem_PrivacyPolicy(object sender, RoutedEventArgs e)
        {
            Utils.MixpanelNotification.SendNotification("Main Panel - Settings PrivactyPolicy");
            OpenBrowserLinks(2);
        }

        /// <summary>
        /// The disconnect is awaited before shutdown, so a connected session is torn down first; a
        /// connection still in progress is not disconnected here. LastVersionCheck is then cleared
        /// and the application exits.
        /// </summary>
        private async void MenuItem_Quit(object sender, RoutedEventArgs e)
        {
            Utils.MixpanelNotification.SendNotification("Main Panel - Settings Quit");
            if (SdkObject.WlvpnSdkManager.IsConnected)
            {
                await SdkObject.DisconnectVPN();
            }
            UpdateVersionCheckOnQuit();
            Application.Current.Shutdown();
        }

        public async void MenuItem_Signout(object sender, RoutedEventArgs e)
        {
            Utils.MixpanelNotification.SendNotification("Main Panel - Settings Sign out");
        }

        /// <summary>
        /// Reads the style on every call; the Connect enable and hover handlers return early in
        /// dark mode and leave the background as the style set it.
        /// </summary>
        private bool IsDarkmode()
        {
            return StyleModeDefiner.DefineAppStyle() == RalraNex.Services.Persistence.Style.Dark;
        }

        /// <summary>
        /// Picks the light-mode button background: enabled gets one brush; disabled gets another
        /// while connected, the enabled brush while locations are refreshing, and a third
        /// otherwise. A new brush is converted from its hex string on every call.
        /// </summary>
        private void Connect_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsDarkmode())
            {
                return;
            }

            if (Connect.IsEnabled)
            {
                Connect.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00B161");
            }
            else
            {
                if (SdkObject.WlvpnSdkManager.IsConnected)
                {
                    Connect.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#959596");
                }
                else if (SdkObject.LocationsRefreshing)
                {
                    Connect.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00B161");
                }
                else
                {
                    Connect.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#B2F0C1");
                }
            }
        }

        /// <summary>
        /// Hover brush depends on the caption: "Disconnect" gets its own hover brush; otherwise
        /// only an enabled button with a non-empty caption changes, so a disabled or blank button
        /// keeps its background.
        /// </summary>
        private void Connect_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsDarkmode())
            {
                return;
            }

            if (Connect.Content.Equals("Disconnect"))
            {
                Connect.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#787879");
            }
            else if (Connect.IsEnabled && !Connect.Content.Equals(""))
            {
                Connect.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00B161");
            }
        }

        /// <summary>
        /// Restores the resting brush by caption alone: "Disconnect" gets its resting brush and any
        /// other caption the connect resting brush, whether or not the button is enabled.
        /// </summary>
        private void Connect_MouseLeave(object sender, MouseEventArgs e)
        {
            if(IsDarkmode())
            {
                return;
            }

            if(Connect.Content.Equals("Disconnect"))
            {
                Connect.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#959596");
            }
            else
            {
                Connect.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00D072");
            }
        }

        /// <summary>
        /// Hover feedback pairs: each enter handler fills a circle or shows a border, and the
        /// matching leave handler makes it transparent or hides it again.
        /// </summary>
        private void chevronGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            chevroncircle.Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#F3F3F3");
        }

        private void chevronGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            chevroncircle.Fill = Brushes.Transparent;
        }

        private void protocolsCircle_MouseEnter(object sender, MouseEventArgs e)
        {
            protocolcheroncircle.Fill = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFFFFF");
        }

        private void protocolsCircle_MouseLeave(object sender, MouseEventArgs e)
        {
            protocolcheroncircle.Fill = Brushes.Transparent;
        }

        private void gearicon_MouseEnter(object sender, MouseEventArgs e)
        {
            GearBorder.Visibility = Visibility.Visible;
        }

        private void gearicon_MouseLeave(object sender, MouseEventArgs e)
        {
            GearBorder.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Runs only on a hidden-to-visible transition. In order: the daily version check, the
        /// once-per-calendar-day notification fetch, then a locations refresh. Any exception, such
        /// as a stored date that fails to parse, is reported and skips every remaining step for
        /// this showing.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if ((bool)e.OldValue == false && (bool)e.NewValue == true)
                {
                    string lastVerificationString = Utils.AppSettingsHelper.GetValue("LastVersionCheck");

                    // An empty LastVersionCheck, on first run or after quitting, only records the
                    // time; no version comparison happens on this showing.
                    if (string.IsNullOrEmpty(lastVerificationString))
                    {
                        Utils.Api.SaveLastVersionCheck();
                    }
                    else
                    {
                        var culture = CultureInfo.CurrentCulture;

                        // Parsing uses the current culture's date format; a string that does not
                        // match throws into the catch below.
                        DateTime lastVerification = Convert.ToDateTime(lastVerificationString, culture.DateTimeFormat);

                        var myDateTime = DateTime.Now;
                        var diferenceTime = myDateTime.Subtract(lastVerification);

                        // More than 24 hours must have passed: stored yesterday at 09:00 and shown
                        // today at 10:00 gives 25 hours and a check; 24 hours or less does
                        // nothing.
                        if (diferenceTime.TotalHours > 24)
                        {
                            Console.WriteLine("It Will check for updates");
                            // The new check time is saved before the version lookup, so a failed
                            // or unparsable lookup still waits another 24 hours, and an unparsable
                            // version string leaves updateImage as it was.
                            Utils.Api.SaveLastVersionCheck();
                            // A newer version shows updateImage, and with it Settings' "Update now".
                            if (Version.TryParse(Utils.Api.GetLatestVersionNumber(), out Version latest) && latest > Version.Parse(ClientApi.Version))
                            {
                                updateImage.Visibility = Visibility.Visible;
                            }
                        }
                    }

                    string dateNotificationsFetchedString = Utils.AppSettingsHelper.GetValue("NotificationsFetched");

                    // With no stored fetch date, notifications are fetched.
                    bool fetchNotifications = true;

                    if(!string.IsNullOrEmpty(dateNotificationsFetchedString))
                    {
                        DateTime dateNow = DateTime.Now.Date;

                        // Only calendar dates are compared: fetched at 23:50 yesterday and shown
                        // at 00:10 today fetches again, while several showings on one day fetch
                        // once. DateTime.Parse uses the current culture and throws into the catch
                        // on a bad value.
                        DateTime fetchedDate = DateTime.Parse(dateNotificationsFetchedString);

                        fetchNotifications = dateNow > fetchedDate.Date;
                    }

                    if (fetchNotifications)
                    {
                        string oldId = Utils.AppSettingsHelper.GetValue("LastNotificationId");
                        // LastNotificationId is read on each side of this construction and both
                        // values are passed to SetNotificationBell.
                        _notificationCenterCollapseView = new NotificationCenterCollapseView(this);

                        string newId = Utils.AppSettingsHelper.GetValue("LastNotificationId");

                        // Set notification bell
                        SetNotificationBell(oldId, newId);
                    }
                    // Locations are refreshed on showing only when ButtonEnable and AllCitiesPing
                    // are both true.
                    if (SdkObject.ButtonEnable && SdkObject.AllCitiesPing)
                    {
                        SdkObject.RefreshLocationsIfNeeded();
                    }
                }
            }
            catch (Exception ex)
            {
                BugsnagNotification.SendNotification("[Collapsed_IsVisibleChanged] There was a error in the verification: " + ex.Message);
                Console.WriteLine("There was a error verifying for a version update: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the feedback ribbon when either rule holds and never hides it. Rule one: a closed
        /// date exists and more than MinDays days have passed since it. Rule two: no sent date
        /// exists, or more than MaxDays days have passed since it. With MinDays 7, a ribbon closed
        /// 10 days ago reappears even if feedback was sent yesterday.
        /// </summary>
        public void FeedbackCheck()
        {
            try
            {
                var culture = CultureInfo.CurrentCulture;

                string lastFeedbackClosedString = Utils.AppSettingsHelper.GetValue("LastFeedbackClosed");
                string lastFeedbackSentString = Utils.AppSettingsHelper.GetValue("LastFeedbackSent");

                if (!string.IsNullOrEmpty(lastFeedbackClosedString))
                {

                    // Dates use the current culture's format and MinDays and MaxDays must parse as
                    // integers; any failure throws into the catch and skips the rest.
                    if (DateTime.Now.Subtract(Convert.ToDateTime(lastFeedbackClosedString, culture.DateTimeFormat)).TotalDays > (int.Parse(Utils.AppSettingsHelper.GetValue("MinDays"))))
                    {
                        FeedbackNotificationRibbon.Visibility = Visibility.Visible;
                    }
                }
                if (string.IsNullOrEmpty(lastFeedbackSentString) || DateTime.Now.Subtract(Convert.ToDateTime(lastFeedbackSentString, culture.DateTimeFormat)).TotalDays > int.Parse(Utils.AppSettingsHelper.GetValue("MaxDays")))
                {
                    FeedbackNotificationRibbon.Visibility = Visibility.Visible;
                }


            }
            catch (Exception ex)
            {
                BugsnagNotification.SendNotification("[LastFeedbackSent] There was a error verifying last feedback Sent: " + ex.Message);
                Console.WriteLine("There was a error verifying for a version update: " + ex.Message);
            }
        }
        /// <summary>
        /// Clicks on the top image, gray panel and error panel close the favorites panel.
        /// </summary>
        private void topImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FavoritesControl.Visibility = Visibility.Hidden;
        }

        private void graypanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FavoritesControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// While a connection is in progress, clicks on the window leave the favorites panel as it
        /// is.
        /// </summary>
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!SdkObject.WlvpnSdkManager.IsConnecting)
            {
                FavoritesControl.Visibility = Visibility.Hidden;
            }         
        }

        private void ErrorVPN_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FavoritesControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The expand control goes to full opacity on hover and rests at 0.72.
        /// </summary>
        private void ExpandCollapse_MouseEnter(object sender, MouseEventArgs e)
        {
            ExpandCollapse.Opacity = 1;
        }

        private void ExpandCollapse_MouseLeave(object sender, MouseEventArgs e)
        {
            ExpandCollapse.Opacity = 0.72;
        }

        private void ExpandCollapse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoToExpanded();
        }

        /// <summary>
        /// Opens the expanded window on menu option 1 when ButtonEnable is set or locations are
        /// refreshing; otherwise it disables the locations side menu and opens option 2. The
        /// expanded window is shown before this one hides.
        /// </summary>
        public void GoToExpanded()
        {
            FavoritesControl.Visibility = Visibility.Hidden;

            if (SdkObject.ButtonEnable || SdkObject.LocationsRefreshing)
            {
                VpnExpandedWindow.ExpandedSideMenu.SetMenuOption(1);
            }
            else
            {
                VpnExpandedWindow.ExpandedSideMenu.LocationsSideMenu.IsEnabled = false;
                VpnExpandedWindow.ExpandedSideMenu.SetMenuOption(2);
            }

            VpnExpandedWindow.Show();
            Hide();
        }

        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            VpnExpandedWindow.ShowFeedbackWindow();
            Hide();
        }

        /// <summary>
        /// Only records the dismissal; the ribbon's visibility is not changed here.
        /// </summary>
        private void FeedbackClose_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Utils.SaveLastFeedbackClosed(false);
        }

        private void ExpandedViewFeedback_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GoToExpanded();

            Hide();
        }

        /// <summary>
        /// Builds a fresh notification view on each click, resets the bell to the no-notification
        /// icon, then hides this window and shows the view.
        /// </summary>
        private void ImageNotificationCenter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _notificationCenterCollapseView = new NotificationCenterCollapseView(this);
            // Reset notification "bell"
            ResetNotificationBell();

            Hide();
            _notificationCenterCollapseView.Show();
        }

        /// <summary>
        /// The icon depends only on the NewNotificationsCount setting: an empty value or exactly "0
        /// New notifications" gives the plain bell, while any other text, such as "3 New
        /// notifications", gives the badged bell.
        /// </summary>
        public void SetNotificationBell(string oldid, string newid)
        {
            bool hasNotification = false;

            string notificationsCount = Utils.AppSettingsHelper.GetValue("NewNotificationsCount");

            if (notificationsCount != "" && notificationsCount != "0 New notifications")
            {
                hasNotification = true;
            }

            if (hasNotification)
            {
                ImageNotificationCenter.Source = new BitmapImage(new System.Uri("/Assets/notifications/withnotification.png", System.UriKind.Relative));
            }
            else
            {
                ImageNotificationCenter.Source = new BitmapImage(new System.Uri("/Assets/notifications/nonotification.png", System.UriKind.Relative));
            }
        }

        public void ResetNotificationBell()
        {
            ImageNotificationCenter.Source = new BitmapImage(new System.Uri("/Assets/notifications/nonotification.png", System.UriKind.Relative));
        }

        /// <summary>
        /// The tooltip shows the stored count text unchanged, the same string SetNotificationBell
        /// tests.
        /// </summary>
        private void ImageNotificationCenter_MouseEnter(object sender, MouseEventArgs e)
        {
            ToolTipText.Text = Utils.AppSettingsHelper.GetValue("NewNotificationsCount");
            NotificationTooltip.Visibility = Visibility.Visible;
            BellBorder.Visibility = Visibility.Visible;
        }

        private void ImageNotificationCenter_MouseLeave(object sender, MouseEventArgs e)
        {
            NotificationTooltip.Visibility = Visibility.Hidden;
            BellBorder.Visibility = Visibility.Hidden;
        }
    }
}
