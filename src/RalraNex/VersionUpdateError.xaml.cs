using System.Windows;

namespace RalraNex
{
    /// <summary>
    /// Tells that the update could not be downloaded or started.
    /// </summary>
    public partial class VersionUpdateError : Window
    {
        public VersionUpdateError()
        {
            InitializeComponent();
        }

        public void GetErrorMessage(string message)
        {
            ErrorMessage.Text = message;
        }
    }
}
