/*
 * Provides bitmap helpers for saving, cropping, scaling and rotating. Every save overload ends in
 * the single-argument Save, which writes a JPEG at quality 95. Transform and Rotate both pass
 * their result through Clean, which copies the pixels into a frozen WriteableBitmap.
 */
#region Using directives

using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using Cards.Common.Models;
using System.Linq.Expressions;
using Object = System.Object;

#endregion

namespace System.Windows.Media.Imaging
{
    public static class BitmapExtentions
    {
        public static void Save(this BitmapSource bitmap, string filePath)
        {
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                var encoder = new JpegBitmapEncoder
                {
                    QualityLevel = 95,
                    Frames = { BitmapFrame.Create(bitmap) }
                };
                encoder.Save(fileStream);
            }
        }

        /// <summary>
        /// The crop uses the rectangle as given; unlike Transform, it does not clamp it to the
        /// bitmap's edges.
        /// </summary>
        public static void Save(this BitmapSource bitmap, string filePath, Int32Rect rect)
        {
            bitmap = new CroppedBitmap(bitmap, rect);
            bitmap.Save(filePath);
        }

        public static void Save(this BitmapSource bitmap, string filePath, Int32Rect rect, Size size)
        {
            Transform(bitmap, rect, size).Save(filePath);
        }

        public static BitmapSource Transform(this BitmapSource bitmap, Int32Rect rect, Size size)
        {
            // check rect
            if (rect.X + rect.Width > bitmap.PixelWidth)
            {
                // This clamps the crop to the right edge: X = 800 and Width = 400 on a
                // 1000-pixel-wide image gives Width = 200. The bottom edge is handled the same way
                // below.
                rect.Width = bitmap.PixelWidth - rect.X;
            }
            if (rect.Y + rect.Height > bitmap.PixelHeight)
            {
                rect.Height = bitmap.PixelHeight - rect.Y;
            }

            // crop
            CroppedBitmap crop = new CroppedBitmap(bitmap, rect);
            // resize
            ScaleTransform transform = new ScaleTransform(size.Width / crop.PixelWidth, size.Height / crop.PixelHeight);
            // The scale factors are target size over cropped size. A 200 by 100 crop with a 400 by
            // 300 target scales by 2 and 3, so the output matches the requested size.
            return (new TransformedBitmap(crop, transform)).Clean();
        }

        public static byte[] GetBytes(this BitmapSource bitmap)
        {
            byte[] bytes;
            using (MemoryStream stream = new MemoryStream())
            {
                var encoder = new JpegBitmapEncoder
                {
                    QualityLevel = 95,
                    Frames = { BitmapFrame.Create(bitmap) }
                };
                encoder.Save(stream);
                bytes = stream.ToArray();
            }
            return bytes;
        }

        public static BitmapSource Rotate(this BitmapSource bitmap)
        {
            // rotate
            RotateTransform transform = new RotateTransform(90);
            // A 90-degree rotation swaps width and height, so a 640 by 480 image becomes 480 by
            // 640.
            return (new TransformedBitmap(bitmap, transform)).Clean();
        }

        public static BitmapSource Clean(this BitmapSource bitmap)
        {
            WriteableBitmap copy = new WriteableBitmap(bitmap.PixelWidth, bitmap.PixelHeight, bitmap.DpiX, bitmap.DpiY, bitmap.Format, null);
            Int32Rect rect = new Int32Rect(0, 0, bitmap.PixelWidth, bitmap.PixelHeight);
            copy.Lock();
            // The buffer size is stride times height, the whole back buffer, so one call fills it
            // while the bitmap is locked.
            bitmap.CopyPixels(rect, copy.BackBuffer, copy.BackBufferStride * copy.PixelHeight, copy.BackBufferStride);
            copy.AddDirtyRect(rect);
            copy.Unlock();
            // Freezing makes the copy read-only and usable from other threads.
            copy.Freeze();
            return copy;
        }
    }
}
