using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RalraNex.Custom_Control
{
    /// <summary>
    /// An on/off switch. A click flips Toggled1 in the class handler, which runs before the owner's
    /// MouseLeftButtonDown handler reads it.
    /// </summary>
    public class ToggleSwitch : UserControl
    {
        private readonly Border _track = new Border { Width = 40, Height = 20, CornerRadius = new CornerRadius(10) };
        private readonly Ellipse _dot = new Ellipse { Width = 16, Height = 16, Margin = new Thickness(2, 0, 2, 0), Fill = Brushes.White };

        public bool Toggled1 { get; set; }

        public ToggleSwitch()
        {
            _track.Child = _dot;
            Content = _track;
            Cursor = Cursors.Hand;
            Dot_InitializeState();
        }

        /// <summary>
        /// Puts the dot and the track colour in step with Toggled1.
        /// </summary>
        public void Dot_InitializeState()
        {
            _dot.HorizontalAlignment = Toggled1 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            _track.Background = Toggled1 ? (SolidColorBrush)new BrushConverter().ConvertFrom("#00D072") : Brushes.LightGray;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Toggled1 = !Toggled1;
            Dot_InitializeState();
            base.OnMouseLeftButtonDown(e);
        }
    }
}
