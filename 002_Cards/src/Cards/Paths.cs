/*
 * Works out two folders once per process, in the static constructor: the folder holding the
 * running executable, and a fixed per-user data folder under local application data, which is
 * created if it is missing.
 */
#region Using directives

using System.IO;
using static System.Environment;
using System.Diagnostics;

#endregion

namespace Cards
{
    public static class Paths
    {
        public static string App { get; private set; }
        public static string AppData { get; private set; }

        static Paths()
        {
            App = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            AppData = Path.Combine(GetFolderPath(SpecialFolder.LocalApplicationData), "Telranix", "InstaCards");
            // CreateDirectory also creates any missing parent folders, so both nested levels
            // appear in one call.
            if (!Directory.Exists(AppData))
                Directory.CreateDirectory(AppData);
        }
    }
}
