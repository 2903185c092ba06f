/*
 * A transparent strip 40 pixels high, pinned to the top of its container, that moves a window when
 * pressed. A left-button press on it calls DragMove on the window last given to GetParent; until
 * then the press gets only the base handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RalraNex
{
    /// <summary>
    /// The top strip of a borderless window: dragging it moves that window.
    /// </summary>
    public class WindowHeader : UserControl
    {
        private Window _parent;

        public WindowHeader()
        {
            Height = 40;
            VerticalAlignment = VerticalAlignment.Top;
            Background = Brushes.Transparent;
        }

        public void GetParent(Window parent)
        {
            _parent = parent;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _parent?.DragMove();
        }
    }
}
