using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VpnSDK.Interfaces;

namespace RalraNex
{
    /// <summary>
    /// The compact panel's list of the locations saved in the setting "favorites"; picking one
    /// connects to it.
    /// </summary>
    public class FavoritesControl : UserControl
    {
        private readonly ListBox _list = new ListBox { DisplayMemberPath = "SearchName" };

        public FavoritesControl()
        {
            Content = _list;
            _list.SelectionChanged += List_SelectionChanged;
        }

        private VPNWindow VpnWindow
        {
            get { return (VPNWindow)Window.GetWindow(this); }
        }

        public void LoadFavoritesList()
        {
            string[] favorites = Utils.AppSettingsHelper.GetValue("favorites").Split(';');
            _list.ItemsSource = VpnWindow.SdkObject.WlvpnSdkManager.Locations.Where(l => favorites.Contains(l.Id)).ToList();
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_list.SelectedItem is ILocation location)
            {
                Visibility = Visibility.Collapsed;
                // As with the Connect button, the first connection shows the notice instead.
                if (Utils.AppSettingsHelper.GetValue("IUnderstand").Equals("0"))
                {
                    VpnWindow.ShowBeforeConnect();
                }
                else
                {
                    VpnWindow.SdkObject.setLocation(location);
                    VpnWindow.SdkObject.ConnectToVPN(location);
                }
            }
        }
    }
}
