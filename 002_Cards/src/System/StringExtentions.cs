/*
 * Checks whether a path names an existing file that has an image extension (.jpg or .png) or an
 * executable extension (.exe), comparing extensions case-insensitively.
 */
#region Using directives

using System.IO;

#endregion

namespace System
{
    public static class StringExtentions
    {
        public static bool IsImage(this string str)
        {
            return File.Exists(str) && (str.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || str.EndsWith(".png", StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsExec(this string str)
        {
            return File.Exists(str) && str.EndsWith(".exe", StringComparison.OrdinalIgnoreCase);
        }
    }
}
