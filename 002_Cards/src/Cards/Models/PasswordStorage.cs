using Cards.Common.Models;

namespace Cards.Models
{
    public class PasswordStorage : IPasswordStorage
    {
        const string UserNameKey = "UserName";
        const string PasswordKey = "Password";

        /// <summary>
        /// The password is written into the per-user settings.json along with the other local
        /// settings.
        /// </summary>
        public void Set(string userName, string password)
        {
            LocalSettings.Current.Set(UserNameKey, userName);
            LocalSettings.Current.Set(PasswordKey, password);
            LocalSettings.Current.Save(); 
        }

        public void Clear()
        {
            // Setting null removes the key, so IsSet becomes false.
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
            get { return LocalSettings.Current.Get(PasswordKey) as string; }
        }

        public bool IsSet()
        {
            return string.IsNullOrEmpty(LocalSettings.Current.Get(UserNameKey) as string) == false &&
                   string.IsNullOrEmpty(LocalSettings.Current.Get(PasswordKey) as string) == false;
        }
    }
}
