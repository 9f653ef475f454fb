/*
 * Sets up the analytics base class for this app with a tracking id, a client id, the OS version,
 * the app name and version from ISettings, and the primary screen size. The client id is read from
 * the registry, machine-wide first and then per user. When neither exists, a new id is created and
 * stored per user so it stays the same across runs. TrackCampaignFromRegistry reports campaign
 * values found in the registry.
 */
using System;
using Microsoft.Win32;
using Cards.Common.Models;

namespace Cards.Models
{
    public class Tracker : UniversalAnalytics
    {
        const string GlobalRegPath = @"SOFTWARE\Telranix\";
        const string UidKeyName = "GAClientID";
        const string CampaignRegPath = @"SOFTWARE\Telranix\InstaCards\GA\Campaign\";
        readonly LocalSettings _settings = LocalSettings.Current;

        public Tracker(IServiceProvider serviceProvider)
            : base()
        {
            Init("UA-XXXXXXXX-X", GetClientId(), Environment.OSVersion.ToString());
            an = serviceProvider.GetService<ISettings>().AppId;
            av = serviceProvider.GetService<ISettings>().AppVersion;
            // Screen size text is width, "x", height, for example 1920x1080.
            sr = System.Windows.SystemParameters.PrimaryScreenWidth + "x" + System.Windows.SystemParameters.PrimaryScreenHeight;
        }

        /// <summary>
        /// Uses the machine-wide campaign key if it exists, otherwise the per-user one, and does
        /// nothing if neither exists. Each of the six values is null when missing or not a string.
        /// Any exception is swallowed.
        /// </summary>
        public void TrackCampaignFromRegistry()
        {
            try
            {
                RegistryKey regKey;
                if (Registry.LocalMachine.IsSubKeyExists(CampaignRegPath))
                    regKey = Registry.LocalMachine;
                else if (Registry.CurrentUser.IsSubKeyExists(CampaignRegPath))
                    regKey = Registry.CurrentUser;
                else
                    return;

                var id = regKey.GetXValue(CampaignRegPath, "Id") as string;
                var name = regKey.GetXValue(CampaignRegPath, "Name") as string;
                var source = regKey.GetXValue(CampaignRegPath, "Source") as string;
                var medium = regKey.GetXValue(CampaignRegPath, "Medium") as string;
                var keyword = regKey.GetXValue(CampaignRegPath, "Keyword") as string;
                var content = regKey.GetXValue(CampaignRegPath, "Content") as string;
                TrackCampaign(id, name, source, medium, keyword, content);
            }
            catch { }
        }

        /// <summary>
        /// A machine-wide id wins over a per-user one. A newly generated GUID is written only under
        /// the current user.
        /// </summary>
        private string GetClientId()
        {
            var uid = Registry.LocalMachine.GetXValue(GlobalRegPath, UidKeyName) as string;
            if (string.IsNullOrEmpty(uid))
            {
                uid = Registry.CurrentUser.GetXValue(GlobalRegPath, UidKeyName) as string;
                if (string.IsNullOrEmpty(uid))
                {
                    uid = Guid.NewGuid().ToString();
                    Registry.CurrentUser.SetXValue(GlobalRegPath, UidKeyName, uid);
                }
            }
            return uid;
        }
    }
}
