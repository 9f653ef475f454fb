/*
 * A scroll viewer that scrolls only sideways and turns mouse wheel input into horizontal movement,
 * so a wide row of content can be browsed with the wheel alone.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Cards.Controls
{
    public class HorizontalScrollViewer : ScrollViewer
    {
        public HorizontalScrollViewer()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            IsTabStop = false;
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            // With content scrolling the offset counts logical items, so each wheel notch moves
            // one item; a Delta of zero falls into the else branch and moves right by one.
            if (CanContentScroll)
            {
                if (e.Delta > 0)
                    ScrollToHorizontalOffset(HorizontalOffset - 1);
                else
                {
                    ScrollToHorizontalOffset(HorizontalOffset + 1);
                }
            }
            else
            {
                // Here the offset is in pixels, so a Delta of +120 moves the view 120 pixels left
                // and -120 moves it 120 pixels right.
                ScrollToHorizontalOffset(HorizontalOffset - e.Delta);
            }
        }
    }
}
