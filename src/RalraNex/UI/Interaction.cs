using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalraNex.UI
{
    /// <summary>
    /// Attaches behaviours to a list from XAML: each one added to Behaviors is attached to it.
    /// </summary>
    public static class Interaction
    {
        // Registered under another name so XAML adds to the collection instead of replacing it.
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(ObservableCollection<ItemDraggingBehavior>), typeof(Interaction));

        public static ObservableCollection<ItemDraggingBehavior> GetBehaviors(DependencyObject element)
        {
            ObservableCollection<ItemDraggingBehavior> behaviors = (ObservableCollection<ItemDraggingBehavior>)element.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new ObservableCollection<ItemDraggingBehavior>();
                behaviors.CollectionChanged += (sender, e) =>
                {
                    foreach (ItemDraggingBehavior behavior in e.NewItems)
                    {
                        behavior.Attach((ListBox)element);
                    }
                };
                element.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }

    /// <summary>
    /// Dragging a row by its handle (the image named flagImage) and dropping it on another row
    /// moves that item to the other's place within the list's items.
    /// </summary>
    public class ItemDraggingBehavior
    {
        private ListBox _list;
        private object _dragged;

        public void Attach(ListBox list)
        {
            _list = list;
            _list.AllowDrop = true;
            _list.PreviewMouseLeftButtonDown += List_PreviewMouseLeftButtonDown;
            _list.Drop += List_Drop;
        }

        private void List_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled, so grabbing the handle does not select the row and connect.
            if (e.OriginalSource is FrameworkElement handle && handle.Name == "flagImage")
            {
                e.Handled = true;
                _dragged = handle.DataContext;
                DragDrop.DoDragDrop(_list, _dragged, DragDropEffects.Move);
            }
        }

        private void List_Drop(object sender, DragEventArgs e)
        {
            IList items = _list.ItemsSource as IList;
            object target = (e.OriginalSource as FrameworkElement)?.DataContext;
            if (items != null && target != _dragged && items.Contains(target) && items.Contains(_dragged))
            {
                int index = items.IndexOf(target);
                items.Remove(_dragged);
                items.Insert(index, _dragged);
            }
        }
    }
}
