using System;
using System.Windows;
using System.Windows.Controls;

namespace RalraNex
{
    /// <summary>
    /// The side menu of the expanded window.
    /// </summary>
    public partial class ExpandedSideMenu : UserControl
    {
        private VPNWindowExpanded _expanded;

        public ExpandedSideMenu()
        {
            InitializeComponent();
        }

        public void GetExpandedWindow(VPNWindowExpanded expanded)
        {
            _expanded = expanded;
        }

        /// <summary>
        /// Option 1 opens the locations window, 2 shows the settings and 13 the notifications.
        /// </summary>
        public void SetMenuOption(int option)
        {
            switch (option)
            {
                case 1:
                    Locations locations = new Locations(_expanded.SdkObject);
                    locations.getMainVPNWindow(_expanded.VpnWindow);
                    // The locations close back to the compact panel, so this window hides too.
                    locations.Closed += (sender, e) => _expanded.Hide();
                    // Shown once the caller has shown this window, so that they stand in front.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        locations.Owner = _expanded;
                        locations.Show();
                    }));
                    break;
                case 2:
                    _expanded.ProtocolsControl.getObjects(_expanded.SdkObject, _expanded.VpnWindow);
                    _expanded.ProtocolsControl.LoadConfiguration();
                    _expanded.ShowPage(_expanded.SettingsPage);
                    break;
                case 13:
                    _expanded.NotificationsPage.ItemsSource = Utils.Api.GetNotifications();
                    _expanded.ShowPage(_expanded.NotificationsPage);
                    break;
            }
        }

        private void MenuOption_Click(object sender, RoutedEventArgs e)
        {
            SetMenuOption(int.Parse((string)((Button)sender).Tag));
        }
    }
}
