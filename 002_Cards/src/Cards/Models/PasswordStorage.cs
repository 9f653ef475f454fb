/*
 * Keeps the login name and password as two keys in the shared per-user LocalSettings. The name is
 * stored as plain text; the password goes through Protect and Unprotect. Set and Clear save the
 * file at once, while the getters read the in-memory values.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Cards.Common.Models;

namespace Cards.Models
{
    public class PasswordStorage : IPasswordStorage
    {
        const string UserNameKey = "UserName";
        const string PasswordKey = "Password";

        /// <summary>
        /// The password is written into the per-user settings.json along with the other local
        /// settings, protected with DPAPI for the current Windows user.
        /// </summary>
        public void Set(string userName, string password)
        {
            LocalSettings.Current.Set(UserNameKey, userName);
            LocalSettings.Current.Set(PasswordKey, Protect(password));
            LocalSettings.Current.Save(); 
        }

        /// <summary>
        /// Setting null removes both keys, so IsSet is false afterwards.
        /// </summary>
        public void Clear()
        {
            LocalSettings.Current.Set(UserNameKey, null);
            LocalSettings.Current.Set(PasswordKey, null);
            LocalSettings.Current.Save();
        }

        public string UserName 
        {
            get { return LocalSettings.Current.Get(UserNameKey) as string; }
        }

        public string Password
        {
            get { return Unprotect(LocalSettings.Current.Get(PasswordKey) as string); }
        }

        /// <summary>
        /// Both values must be non-empty strings; a value of any other type counts as missing.
        /// </summary>
        public bool IsSet()
        {
            return string.IsNullOrEmpty(LocalSettings.Current.Get(UserNameKey) as string) == false &&
                   string.IsNullOrEmpty(LocalSettings.Current.Get(PasswordKey) as string) == false;
        }

        /// <summary>
        /// A null or empty password is stored unchanged. DPAPI with CurrentUser scope means only
        /// this Windows user can decrypt the value, and Base64 lets the bytes sit in JSON.
        /// </summary>
        static string Protect(string password)
        {
            if (string.IsNullOrEmpty(password))
                return password;
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        static string Unprotect(string stored)
        {
            if (string.IsNullOrEmpty(stored))
                return stored;
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                // Saved in clear text by an earlier version; the next Set protects it.
                return stored;
            }
        }
    }
}
