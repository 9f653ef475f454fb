/*
 * Converts between the app's portable rectangle model and WPF's Rect and Int32Rect by copying X,
 * Y, Width and Height one field at a time.
 */
#region Using directives

using System.Windows;

#endregion

namespace Cards
{
    public static class PortableRectExtentions
    {
        public static Rect ToWindowsRect(this Common.Models.Rect rect)
        {
            return new Rect { X = rect.X, Y = rect.Y, Width = rect.Width, Height = rect.Height };
        }

        public static Int32Rect ToInt32Rect(this Common.Models.Rect rect)
        {
            return new Int32Rect { X = (int)rect.X, Y = (int)rect.Y, Width = (int)rect.Width, Height = (int)rect.Height };
        }

        public static Common.Models.Rect ToPortableRect(this Rect rect)
        {
            // The double-to-uint casts drop the fraction, so a WPF Rect with X = 12.9 and Width =
            // 100.5 becomes X = 12 and Width = 100.
            return new Common.Models.Rect { X = (uint)rect.X, Y = (uint)rect.Y, Width = (uint)rect.Width, Height = (uint)rect.Height };
        }
    }
}
