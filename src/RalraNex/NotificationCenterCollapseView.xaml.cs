/*
 * Shows the notifications fetched from the API once at construction, or an empty-state panel when
 * there are none. The header receives this window on load. Clicking the border opens the expanded
 * window at menu option 13, and the back control shows the VPN window again. Both close this
 * window.
 */
using RalraNex.Entities;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalraNex
{
	/// <summary>
	/// Interaction logic for NotificationCenterCollapseView.xaml
	/// </summary>
	public partial class NotificationCenterCollapseView : Window
	{
		private readonly ObservableCollection<Notification> _notificationList;
		private readonly VPNWindow _vpnWindow;

		public NotificationCenterCollapseView(VPNWindow main)
		{
			InitializeComponent();

			_vpnWindow = main;
			// Fetching the notifications also saves LastNotificationId, NewNotificationsCount and
			// NotificationsFetched, which VPNWindow reads.
			_notificationList = new ObservableCollection<Notification>(Utils.Api.GetNotifications());
			notificationslist.ItemsSource = _notificationList;
			// The list is filled only here, so notifications arriving while the window is open do
			// not appear.
			if (notificationslist.Items.Count <= 0)
			{
				notificationslist.Visibility = Visibility.Collapsed;
				EmptyState.Visibility = Visibility.Visible;
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.WindowHeader.GetParent(this);
		}

		private void Border_MouseDown(object sender, MouseButtonEventArgs e)
		{
			_vpnWindow.VpnExpandedWindow.ExpandedSideMenu.SetMenuOption(13);
			_vpnWindow.VpnExpandedWindow.Show();
			Close();
		}

		private void BackGrid_MouseEnter(object sender, MouseEventArgs e)
		{
			// The back circle is half visible while the pointer is over it and hidden otherwise.
			BackCircle.Opacity = 0.5;
		}

		private void BackGrid_MouseLeave(object sender, MouseEventArgs e)
		{
			BackCircle.Opacity = 0;
		}

		private void BackGrid_MouseUp(object sender, MouseButtonEventArgs e)
		{
			_vpnWindow.Show();
			Close();
		}
	}
}
