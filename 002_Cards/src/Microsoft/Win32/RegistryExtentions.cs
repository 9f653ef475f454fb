namespace Microsoft.Win32
{
    public static class RegistryExtentions
    {
        /// <summary>
        /// returns the value under this key
        /// </summary>
        /// <param name="baseKey"></param>
        /// <param name="path"></param>
        /// <param name="name"></param>
        /// <returns>value</returns>
        public static object GetXValue(this RegistryKey baseKey, string path, string name)
        {
            // A missing subkey yields null rather than throwing; a missing value under an existing
            // key is also null from GetValue.
            using (RegistryKey key = baseKey.OpenSubKey(path))
                return key != null
                    ? key.GetValue(name)
                    : null;
        }

        /// <summary>
        /// CreateSubKey opens the key if present and creates every missing level of the path
        /// otherwise, so this writes even on first run.
        /// </summary>
        public static void SetXValue(this RegistryKey baseKey, string path, string name, object value)
        {
            using (RegistryKey key = baseKey.CreateSubKey(path))
                key.SetValue(name, value);
        }

        /// <summary>
        /// checks if a subkey is exists.
        /// </summary>
        /// <param name="baseKey"></param>
        /// <param name="path"></param>
        /// <returns>true if subkey exists, otherwise false</returns>
        public static bool IsSubKeyExists(this RegistryKey baseKey, string path)
        {
            // Any failure opening the key, including access errors, is reported as absent rather
            // than thrown.
            try
            {
                using (RegistryKey key = baseKey.OpenSubKey(path))
                    return key != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
