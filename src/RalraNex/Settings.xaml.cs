/*
 * Settings window that wraps ProtocolsControl. The constructor passes it the SDK monitor and main
 * window, loading fills it from stored settings, and closing by any route re-shows the main
 * window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace RalraNex
{
    /// <summary>
    /// Lógica de interacción para Settings.xaml
    /// </summary>
    public partial class Settings
    {
        private readonly VPNWindow mainwindow;
        public Settings(SDKMonitor sdk, VPNWindow main)
        {
            InitializeComponent();
            mainwindow = main;
            ProtocolsControl.getObjects(sdk, main);
            // The control is made taller when the main window shows its update image, the same
            // condition that makes UpdateMessage visible in getObjects.
            if (main.updateImage.Visibility == Visibility.Visible)
            {
                ProtocolsControl.Height = 1050;
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The shadow appears only once the content is scrolled away from the top.
            if (e.VerticalOffset > 0)
            {
                Shadow.Visibility = this.Visibility;
            }
            else
            {
                Shadow.Visibility = Visibility.Hidden;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            mainwindow.ActivateRadioButtons();
            mainwindow.Show();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ProtocolsControl.LoadConfiguration();
        }
    }
}
