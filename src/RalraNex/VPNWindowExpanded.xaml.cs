using System.ComponentModel;
using System.Windows;

namespace RalraNex
{
    /// <summary>
    /// The expanded window: its side menu shows the locations, the settings or the notifications,
    /// and it holds the feedback page. Closing it hides it and shows the compact panel again.
    /// </summary>
    public partial class VPNWindowExpanded : Window
    {
        public SDKMonitor SdkObject { get; }
        public VPNWindow VpnWindow { get; set; }

        public VPNWindowExpanded(SDKMonitor sdk)
        {
            InitializeComponent();
            SdkObject = sdk;
            ExpandedSideMenu.GetExpandedWindow(this);
            FeedbackThankyou.GetExpandedWindow(this);
            FeedbackThankyou.Description.Text = "Thank you for your feedback!";
        }

        /// <summary>
        /// Shows one page of the window and collapses the others.
        /// </summary>
        public void ShowPage(UIElement page)
        {
            foreach (UIElement child in Pages.Children)
            {
                child.Visibility = child == page ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void ShowFeedbackWindow()
        {
            FeedbackText.Text = string.Empty;
            FeedbackError.Visibility = Visibility.Collapsed;
            ShowPage(FeedbackPage);
            Show();
        }

        public void ShowCompactPanel()
        {
            Hide();
            VpnWindow.Show();
        }

        private void btnSendFeedback_Click(object sender, RoutedEventArgs e)
        {
            if (Utils.Api.SendFeedback(FeedbackText.Text))
            {
                Utils.SaveLastFeedbackClosed(true);
                VpnWindow.FeedbackNotificationRibbon.Visibility = Visibility.Collapsed;
                ShowPage(FeedbackThankyou);
            }
            else
            {
                FeedbackError.SetErrorMessage("Your feedback could not be sent.", "Please try again later.");
                FeedbackError.Visibility = Visibility.Visible;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            ShowCompactPanel();
        }
    }
}
