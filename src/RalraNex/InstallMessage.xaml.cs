using System.Windows;

namespace RalraNex
{
    /// <summary>
    /// The TAP driver prompt; installing goes through the VPN SDK.
    /// </summary>
    public partial class InstallMessage : Window
    {
        private readonly SDKMonitor _sdk;

        public InstallMessage(SDKMonitor sdk)
        {
            InitializeComponent();
            _sdk = sdk;
        }

        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            if (_sdk.InstallTapDriver())
            {
                Close();
            }
            else
            {
                MessageText.Text = "The TAP driver could not be installed.";
                btnInstall.IsEnabled = false;
            }
        }
    }
}
