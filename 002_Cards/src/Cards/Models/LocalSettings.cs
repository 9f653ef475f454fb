/*
 * Keeps a string-keyed dictionary of settings in a settings.json file in a given folder. It loads
 * once on construction and writes back only on Save. Two shared instances are offered: Current for
 * the file in app data and App for the one in the app folder, which Settings reads. Values come
 * back as whatever Json.NET deserializes, so callers cast them.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Cards.Models
{
    /// <summary>
    /// Настройки приложения, не привязанные к логину пользователя
    /// При любом изменении вызвать Save() для записи в файл.
    /// </summary>
    public class LocalSettings
    {
        static LocalSettings _localSettings = null;
        /// <summary>
        /// Created on first access; after that every caller shares the same instance and its
        /// in-memory dictionary.
        /// </summary>
        public static LocalSettings Current
        {
            get 
            {
                if (_localSettings == null)
                    _localSettings = new LocalSettings(Paths.AppData);
                return _localSettings;
            }
        }

        static LocalSettings _appSettings = null;
        public static LocalSettings App
        {
            get
            {
                if (_appSettings == null)
                    _appSettings = new LocalSettings(Paths.App);
                return _appSettings;
            }
        }

        string _file;
        object _lock = new object();
        Dictionary<string, object> _dict;

        public LocalSettings(string path)
        {
            _file = Path.Combine(path, "settings.json");
            Load();
        }

        /// <summary>
        /// A missing, unreadable or invalid file leaves an empty dictionary. Either way, any
        /// unsaved changes in memory are dropped.
        /// </summary>
        public void Load()
        {
            if (File.Exists(_file))
            {
                try
                {
                    lock (_lock)
                    {
                        var txt = File.ReadAllText(_file);
                        _dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(txt);
                    }
                    return;
                }
                catch { }
            }

            _dict = new Dictionary<string, object>();
        }

        /// <summary>
        /// The lock is taken only here and in Load.
        /// </summary>
        public void Save()
        {
            lock (_lock)
            {
                var txt = JsonConvert.SerializeObject(_dict);
                File.WriteAllText(_file, txt);
            }
        }

        public object Get(string key)
        {
            if (_dict.ContainsKey(key))
                return _dict[key];

            return null;
        }

        /// <summary>
        /// A null value removes the key, so stored values are never null and a null from Get always
        /// means the key is absent.
        /// </summary>
        public void Set(string key, object value)
        {
            if (value == null)
            {
                Remove(key);
                return;
            }

            if (_dict.ContainsKey(key))
                _dict[key] = value;
            else
                _dict.Add(key, value);
        }

        public void Remove(string key)
        {
            if (_dict.ContainsKey(key))
                _dict.Remove(key);
        }

        public bool Contains(string key)
        {
            return _dict.ContainsKey(key);
        }

        /// <summary>
        /// Returns the live dictionary, not a copy; changes made through it still need Save to
        /// reach the file.
        /// </summary>
        public IDictionary<string, object> Items
        {
            get { return _dict; }
        }
    }
}
