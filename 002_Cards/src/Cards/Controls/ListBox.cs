using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Cards.Controls
{
    /// <summary>
    /// A ListBox whose items raise a Click event instead of being selected on a left click
    /// </summary>
    public class ClickableListBox : ListBox
    {

        /// <summary>
        /// Governs only right-click selection; a left click never selects an item.
        /// </summary>
        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        /// <summary>
        /// Use our modified item
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated container is a ClickableListBoxItem, which is where the
            // click-instead-of-select behaviour lives.
            return new ClickableListBoxItem();
        }

        public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.Register("IsSelectable", typeof(bool), typeof(ClickableListBox), new PropertyMetadata(true));
    }

    /// <summary>
    /// A ListBoxItem which raises a Click event on a left mouse click instead of selecting itself
    /// </summary>
    public class ClickableListBoxItem : ListBoxItem
    {
        /// <summary>
        /// Bubbles, so one handler on the list can serve all its items.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = 
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ClickableListBoxItem));

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Do nothing to avoid automatic selection
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Raise the Click event
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // The item's Content is passed as the source, so handlers receive the clicked data
            // item rather than the container.
            var newEventArgs = new RoutedEventArgs(ClickEvent, Content);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Only is clickable on IsSelectable listbox
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            var listbox = this.FindAncestor<ClickableListBox>();

            // Right-click selection runs only when the enclosing list has IsSelectable set.
            if (listbox.IsSelectable)
            {
                base.OnMouseRightButtonDown(e);
            }
        }
    }
}
