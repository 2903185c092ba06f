/*
 * WPF user control that shows a two-line error message, with both lines replaced together by
 * SetErrorMessage.
 */
using System.Windows.Controls;

namespace RalraNex
{
   
    public partial class feedbackErrorMessage : UserControl
    {
        public feedbackErrorMessage()
        {
            // Loads the XAML that creates ErrorLine1 and ErrorLine2, so it must run before
            // SetErrorMessage.
            InitializeComponent();
        }

        public void SetErrorMessage(string line1, string line2)
        {
            ErrorLine1.Text = line1;
            ErrorLine2.Text = line2;
        }
    }
}
