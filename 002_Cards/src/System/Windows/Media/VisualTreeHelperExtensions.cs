/*
 * Walks up the visual tree from an element's parent until it reaches an ancestor of type T, or
 * returns null at the root. The starting element is never tested, because the loop takes the
 * parent before checking the type.
 */
#region Using directives

using System.Windows;
using System.Windows.Media;

#endregion

namespace System.Windows.Media
{
    public static class VisualTreeHelperExtensions
    {
        public static T FindAncestor<T>(this DependencyObject dependencyObject)
            where T : DependencyObject
        {
            DependencyObject target = dependencyObject;
            do
            {
                target = VisualTreeHelper.GetParent(target);
            }
            while (target != null && !(target is T));
            return target as T;
        }
    }
}
