/*
 * Turns a bound file path or URI into a bitmap for WPF bindings, and returns null when no such
 * local file exists.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Cards.Controls
{
    public class PathToBitmapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The Uri constructor needs an absolute path or URI, so a relative path throws; a null
            // value throws on ToString.
            Uri uri = new Uri(value.ToString());
            if (File.Exists(uri.LocalPath))
            {
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad reads the whole image during EndInit, so the file is not kept open after
                // conversion.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.UriSource = uri;
                bitmapImage.EndInit();
                return bitmapImage;
            }
            return null;
        }
        /// <summary>
        /// Only one-way conversion is supported; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
