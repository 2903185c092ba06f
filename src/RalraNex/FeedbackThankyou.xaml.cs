/*
 * User control whose close button sends the host VPNWindowExpanded back to its compact panel,
 * using the window reference stored through GetExpandedWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalraNex
{
    /// <summary>
    /// Interaction logic for FeedbackThankyou.xaml
    /// </summary>
    public partial class FeedbackThankyou : UserControl
    {
        private VPNWindowExpanded _expandedwindow;
        public FeedbackThankyou()
        {
            InitializeComponent();
        }

        public void GetExpandedWindow(VPNWindowExpanded expanded)
        {
            _expandedwindow = expanded;
        }

        /// <summary>
        /// Relies on GetExpandedWindow having been called first, since _expandedwindow is otherwise
        /// null here.
        /// </summary>
        private void BtnCross_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _expandedwindow.ShowCompactPanel();
        }
    }
}
