using System.Windows.Controls;

namespace RalraNex
{
    /// <summary>
    /// One row of the notification centre, bound to a notification.
    /// </summary>
    public partial class NotificationItem : UserControl
    {
        public NotificationItem()
        {
            InitializeComponent();
        }
    }
}
