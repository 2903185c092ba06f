using System.Windows;

namespace RalraNex
{
    /// <summary>
    /// The notice shown before the first connection; accepting it saves IUnderstand = 1.
    /// </summary>
    public partial class BeforeConnectWindow : Window
    {
        private readonly VPNWindowExpanded _expanded;

        public BeforeConnectWindow(VPNWindowExpanded expanded)
        {
            InitializeComponent();
            _expanded = expanded;
        }

        private void btnUnderstand_Click(object sender, RoutedEventArgs e)
        {
            Utils.AppSettingsHelper.SetValue("IUnderstand", "1");
            Close();
            // Shown from the locations, which hid themselves: they open again to pick one.
            if (_expanded.IsVisible)
            {
                _expanded.ExpandedSideMenu.SetMenuOption(1);
            }
        }
    }
}
