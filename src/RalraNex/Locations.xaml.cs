/*
 * Shows the VPN locations from the SDK monitor in a list, filters it by search text, and starts a
 * connection either by picking a row or through the top button, which uses the first listed
 * location. Both connect paths go through sdkMonitor.setLocation and ConnectToVPN. The monitor
 * receives this window in the constructor. The public ConnectAnimation, ErrorConnected,
 * btnSelectedConnected and btnSelectedError methods end an attempt by swapping icons, stopping
 * animations and closing. The close flag decides whether closing re-shows the main window, so
 * getMainVPNWindow must have been called before any path that clears it.
 */
using DynamicData.Binding;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using VpnSDK.Interfaces;

namespace RalraNex
{
	public partial class Locations : Window
	{
		/// <summary>
		/// Holds the search results. Each search keystroke clears and refills it, and it serves as
		/// ItemsSource whenever search text is present.
		/// </summary>
		public IObservableCollection<ILocation> tempDestinations { get; } = new ObservableCollectionExtended<ILocation>();
		/// <summary>
		/// Set only when the watermark box gains focus, and cleared after the first one-character
		/// search is reported, so "SearchLocation" is sent at most once per focus.
		/// </summary>
		private bool mixpanelcontrol = false;
		private Storyboard sb;
		private SDKMonitor sdkMonitor;
		private VPNWindow mainvpnwindow;
		private Image targe;
		public bool connectfrombutton = false;
		private string searchwatermark = " Search Location...";
		/// <summary>
		/// While true, Window_Closing does nothing. The connect-result and back-arrow paths set it
		/// false so that closing shows the main window again.
		/// </summary>
		private bool close = true;
		/// <summary>
		/// Set by a favorite icon click, so that the next SelectionChanged only resets it instead
		/// of connecting.
		/// </summary>
		public bool dontconnect = false;
		/// <summary>
		/// da and rt are shared by every SpinnerAnimation call. Calling BeginAnimation with null on
		/// the same rt stops the spin.
		/// </summary>
		private DoubleAnimation da = new DoubleAnimation();
		private RotateTransform rt = new RotateTransform();

		/// <summary>
		/// Target of the top button. Window_Loaded sets it to the first list item, so the list must
		/// be non-empty at load.
		/// </summary>
		private ILocation loc;
		public Locations(SDKMonitor sdk)

		{
			InitializeComponent();
			sdkMonitor = sdk;
			// The list starts bound to the SDK's full collection, and searching swaps ItemsSource
			// between this collection and tempDestinations.
			LocationsList.ItemsSource = sdkMonitor.WlvpnSdkManager.Locations;
			setSelectecLocationTop();
			SearchForgroundSet(false);
			sdkMonitor.GetLocationsWindow(this);
		}

		public void setSelectecLocationTop()
		{
			// "Best Available" is shown alone; any other country is shown as "Country: City".
			if (sdkMonitor.Country.Equals("Best Available"))
			{
				lblSelected.Text = sdkMonitor.Country;

			}
			else
			{
				lblSelected.Text = sdkMonitor.Country + ": " + sdkMonitor.City;

			}
		}

		public void TopConnectedArea()
		{
			// Status text "Disconnect" is read as an active connection. The search panel then
			// moves down to make room for the connected row, and AnimationButton uses the same
			// test to choose the list height.
			if (sdkMonitor.StatusButton.Equals("Disconnect"))
			{
				SearchPanel.Margin = new Thickness(30, 30, 0, 0);
				ConnectedTop.Visibility = Visibility;
				ConnectedTop.Margin = new Thickness(24, -5, 0, 0);
				ConnectedLine.Y1 = 42;
				ConnectedLine.Y2 = 42;
				searchLine.Y1 = 95;
				searchLine.Y2 = 95;
				scrollview.Margin = new Thickness(15, -17, 0, 0);
				ConnectedLine.Visibility = Visibility.Visible;
			}
			else
			{
				ConnectedTop.Visibility = Visibility.Collapsed;
				SearchPanel.Margin = new Thickness(30, 0, 0, 79);
				searchLine.Y1 = 42;
				searchLine.Y2 = 42;
				scrollview.Margin = new Thickness(15, -72, 0, 0);
				ConnectedLine.Visibility = Visibility.Collapsed;
			}
		}
		private void LocationsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// With setting "IUnderstand" at "0", this window hides and BeforeConnectWindow opens
			// instead, and the selection starts no connection.
			if (Utils.AppSettingsHelper.GetValue("IUnderstand").Equals("0"))
			{
				Hide();
				BeforeConnectWindow bc = new BeforeConnectWindow(sdkMonitor.VpnExpandedWindow);
				bc.Show();
			}
			else
			{
				if (!dontconnect)
				{
					// Any nonzero argument takes the scrolled layout, which shrinks the list and
					// brings the button's bottom margin to 21.
					AnimationButton(1);
					Utils.MixpanelNotification.SendConnectNotification("LocationsConnect");
					sdkMonitor.setLocation((ILocation)LocationsList.SelectedItem);
					// The top button stays disabled during this connect.
					btnSelected.IsEnabled = false;
					sdkMonitor.ConnectToVPN(sdkMonitor.WlvpnLocation);
				}
				else
				{
					dontconnect = false;
				}
			}
		}
		/// <summary>
		/// With false, the method walks from the selected row's container to its ContentPresenter
		/// and then to the template's "flagImage", and replaces the flag with a spinning image.
		/// With true, it shows a check and closes. The true branch and ErrorConnected depend on
		/// targe and sb having been set by an earlier false call.
		/// </summary>
		public void ConnectAnimation(bool connected)
		{
			if (!connected)
			{
				txtSearch.IsEnabled = false;
				ListBoxItem aux = (ListBoxItem)LocationsList.ItemContainerGenerator.ContainerFromIndex(LocationsList.SelectedIndex);
				ContentPresenter myContentPresenter = this.FindVisualChild<ContentPresenter>(aux);
				DataTemplate myDataTemplate = myContentPresenter.ContentTemplate;
				targe = (Image)myDataTemplate.FindName("flagImage", myContentPresenter);
				targe.Source = new BitmapImage(new Uri("/Assets/spinnerblue.png", UriKind.Relative));
				try
				{
					sb = (Storyboard)targe.FindResource("spin");
					sb.Begin();
					// The speed ratio is set after Begin; a failure to start the storyboard is
					// ignored.
					sb.SetSpeedRatio(75);
				}
				catch
				{

				}
			}
			else
			{
				sb.Stop();
				targe.Source = new BitmapImage(new Uri("/Assets/check.png", UriKind.Relative));
				CloseWindow();
			}
		}
		public void ErrorConnected()
		{
			sb.Stop();
			targe.Source = new BitmapImage(new Uri("/Assets/error.png", UriKind.Relative));
			CloseWindow();
		}
		/// <summary>
		/// Clearing close makes Window_Closing show the main window. The one-second delay keeps the
		/// result icon visible before the window closes.
		/// </summary>
		private async void CloseWindow()
		{
			close = false;
			await ClosingTasks();
		}
		private async Task ClosingTasks()
		{
			await Task.Delay(1000);
			Close();
		}

		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Only zero versus nonzero offset matters: at the top the button slides away and the
			// list grows, and at any other offset the button returns.
			AnimationButton(e.VerticalOffset);
		}
		private void btnSelected_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Ignored while the SDK reports a connection in progress. Otherwise it locks the list,
			// search box and button, then connects to loc.
			if (!sdkMonitor.WlvpnSdkManager.IsConnecting)
			{
				btnSelected.IsEnabled = false;
				connectfrombutton = true;
				LocationsList.IsEnabled = false;
				txtSearch.IsEnabled = false;
				Utils.MixpanelNotification.SendConnectNotification("LocationsConnectBA");
				sdkMonitor.setLocation(loc);
				sdkMonitor.ConnectToVPN(loc);
				btnConnectText.Visibility = Visibility.Collapsed;
				btnConnectSpinner.Visibility = Visibility.Visible;
				SpinnerAnimation(true);
			}
		}

		/// <summary>
		/// Configures a 0 to 360 degree rotation about the image centre, lasting one second and
		/// repeating forever. false detaches the animation instead of starting it.
		/// </summary>
		public void SpinnerAnimation(bool animate)
		{
			da.From = 0;
			da.To = 360;
			da.Duration = new Duration(TimeSpan.FromSeconds(1));
			da.RepeatBehavior = RepeatBehavior.Forever;
			btnConnectSpinner.RenderTransform = rt;
			btnConnectSpinner.RenderTransformOrigin = new Point(0.5, 0.5);
			if (animate)
			{
				rt.BeginAnimation(RotateTransform.AngleProperty, da);
			}
			else
			{
				rt.BeginAnimation(RotateTransform.AngleProperty, null);
			}
		}
		/// <summary>
		/// Ends a top-button connect: shows the result image at 35×35, stops the spin and closes at
		/// once, without CloseWindow's delay. btnSelectedError does the same with the failure
		/// image.
		/// </summary>
		public void btnSelectedConnected()
		{
			btnConnectSpinner.Height = 35;
			btnConnectSpinner.Width = 35;
			btnConnectSpinner.Source = new BitmapImage(new Uri("/Assets/success.png", UriKind.Relative));
			SpinnerAnimation(false);
			close = false;
			Close();
		}
		public void btnSelectedError()
		{
			btnConnectSpinner.Height = 35;
			btnConnectSpinner.Width = 35;
			btnConnectSpinner.Source = new BitmapImage(new Uri("/Assets/failed.png", UriKind.Relative));
			SpinnerAnimation(false);
			close = false;
			Close();
		}
		public void getMainVPNWindow(VPNWindow main)
		{
			mainvpnwindow = main;
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Shows the main window only when close was cleared. mainvpnwindow comes from
			// getMainVPNWindow.
			if (!close)
			{
				mainvpnwindow.Show();
			}
		}

		private void txtSearch_LostFocus(object sender, RoutedEventArgs e)
		{
			// The watermark is real text in the box, so an emptied box gets it back in grey when
			// focus leaves.
			if (String.IsNullOrEmpty(txtSearch.Text))
			{
				mixpanelcontrol = false;
				SearchForgroundSet(false);
			}
		}

		private void txtSearch_GotFocus(object sender, RoutedEventArgs e)
		{
			// Only the watermark text is cleared on focus, so text the user typed survives
			// refocusing.
			if (txtSearch.Text.Equals(searchwatermark))
			{
				mixpanelcontrol = true;
				SearchForgroundSet(true);
			}
		}
		private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Watermark text counts as empty and rebinds the full list, including when
			// SearchForgroundSet writes the watermark.
			if (txtSearch.Text.Length == 0 || txtSearch.Text.Equals(searchwatermark))
			{
				LocationsList.ItemsSource = sdkMonitor.WlvpnSdkManager.Locations;
			}
			else
			{
				if (txtSearch.Text.Length == 1 && mixpanelcontrol)
				{
					Utils.MixpanelNotification.SendNotification("SearchLocation");
					mixpanelcontrol = false;
				}
				tempDestinations.Clear();
				foreach (var l in sdkMonitor.WlvpnSdkManager.Locations)
				{
					// Upper-casing both sides makes the substring match case-insensitive, so "ber"
					// matches a SearchName containing "BER".
					if (l.SearchName.ToUpper().Contains(txtSearch.Text.ToUpper()))
					{
						tempDestinations.Add(l);
					}
				}
				LocationsList.ItemsSource = tempDestinations;
			}
		}
		private void SearchForgroundSet(bool searching)
		{
			if (!searching)
			{
				txtSearch.Text = searchwatermark;
				txtSearch.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#A3A3A3");

			}
			else
			{
				txtSearch.Text = "";
				txtSearch.Foreground = System.Windows.Media.Brushes.Black;
			}
		}

		private void AnimationButton(double visible)
		{

			// Zero branch: the list height jumps from 420 to 490 (duration 0), and the button's
			// bottom margin eases to -65 over 0.4 s with a quartic curve, moving it down.
			if (visible == 0)
			{
				DoubleAnimation da = new DoubleAnimation
				{
					Duration = TimeSpan.FromSeconds(0),
					From = 420,
					To = 490,
				};
				LocationsList.BeginAnimation(HeightProperty, da);
				ThicknessAnimation th = new ThicknessAnimation
				{
					Duration = TimeSpan.FromSeconds(.4),
					To = new Thickness(0, 0, 0, -65),
					EasingFunction = new QuarticEase()

				};
				btnSelected.BeginAnimation(MarginProperty, th);
				searchLine.Visibility = Visibility.Collapsed;
			}
			else
			{

				int height = 0;
				// 365 when connected leaves room for the connected row, and 420 otherwise.
				if (sdkMonitor.StatusButton.Equals("Disconnect"))
				{
					height = 365;
				}
				else
				{
					height = 420;
				}

				DoubleAnimation a = new DoubleAnimation
				{
					Duration = TimeSpan.FromSeconds(0),
					From = 490,
					To = height,

				};
				LocationsList.BeginAnimation(HeightProperty, a);
				ThicknessAnimation th = new ThicknessAnimation
				{
					Duration = TimeSpan.FromSeconds(.4),
					To = new Thickness(0, 0, 0, 21),
					EasingFunction = new QuarticEase()

				};
				btnSelected.BeginAnimation(MarginProperty, th);
				searchLine.Visibility = Visibility.Visible;

			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			loc = (ILocation)LocationsList.Items[0];
			TopConnectedArea();
			Utils.MixpanelNotification.SendNotification("MainPanel - Locations Window");
		}

		/// <summary>
		/// Adds locations whose Id text appears in the stored favorites string, then all the
		/// others, keeping SDK order within each group. With an empty setting the list is left
		/// unchanged.
		/// </summary>
		private void SortByFavorites()
		{
			string favorites = Utils.AppSettingsHelper.GetValue("favorites");
			if (!string.IsNullOrEmpty(favorites))
			{
				foreach (ILocation l in sdkMonitor.WlvpnSdkManager.Locations)
				{
					if (favorites.Contains(l.Id.ToString()))
					{
						tempDestinations.Add(l);
					}
				}
				foreach (ILocation l in sdkMonitor.WlvpnSdkManager.Locations)
				{
					if (!favorites.Contains(l.Id.ToString()))
					{
						tempDestinations.Add(l);
					}
				}
				LocationsList.ItemsSource = tempDestinations;
			}
		}

		private void SortByPing()
		{

			foreach (ILocation l in sdkMonitor.WlvpnSdkManager.Locations)
			{
				Console.WriteLine("Location: " + l.Country + "," + l.City + " --> PING: " + l.PingMs);
			}

			// Sorted ascending by PingMs after each ping is written to the console.
			LocationsList.ItemsSource = sdkMonitor.WlvpnSdkManager.Locations.OrderBy(c => c.PingMs);
		}

		private void SortByLoad()
		{

			// Keeps only locations that also implement IRegion, ordered by ascending Load.
			LocationsList.ItemsSource = sdkMonitor.WlvpnSdkManager.Locations.OfType<VpnSDK.Interfaces.IRegion>().OrderBy(l => l.Load);

			foreach (VpnSDK.Interfaces.IRegion l in LocationsList.Items)
			{
				Console.WriteLine("Location: " + ((ILocation)l).Country + "," + ((ILocation)l).City + " --> Load: " + l.Load);
			}
		}



		private void backarrow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			close = false;
			mainvpnwindow.Show();
			Close();
		}

		private void SaveFavoriteLocation(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Set before anything else so that the selection change from this click does not
			// connect.
			dontconnect = true;
			Image imgs = sender as Image;
			// The icon is toggled by testing the current source path for one gear image or the
			// other, then the item's Id is passed to Utils.SaveFavorites.
			if (imgs.Source.ToString().Contains("/Assets/gearicondark.png"))
			{
				imgs.Source = new BitmapImage(new Uri("/Assets/gearicon.png", UriKind.Relative));
			}
			else if (imgs.Source.ToString().Contains("/Assets/gearicon.png"))
			{
				imgs.Source = new BitmapImage(new Uri("/Assets/gearicondark.png", UriKind.Relative));
			}
			Utils.SaveFavorites(((ILocation)imgs.DataContext).Id);
		}

		/// <summary>
		/// Depth-first search: each child is tested before its own subtree is searched, and the
		/// first match of the requested type is returned, or null if there is none.
		/// </summary>
		private childItem FindVisualChild<childItem>(DependencyObject obj)
			where childItem : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(obj, i);
				if (child != null && child is childItem)
				{
					return (childItem)child;
				}
				else
				{
					childItem childOfChild = FindVisualChild<childItem>(child);
					if (childOfChild != null)
						return childOfChild;
				}
			}
			return null;
		}

		private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			hovercircle.Visibility = Visibility.Visible;

		}

		private void Grid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			hovercircle.Visibility = Visibility.Collapsed;
		}

		private void btnSelected_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			btnSelected.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00B161");
		}

		private void btnSelected_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			btnSelected.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#00D072");
		}
	}
}
