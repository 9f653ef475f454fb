/*
 * Supplies the app's fixed parameters through ISettings, filled once by the constructor. It also
 * gives access to string resources and to the per-user local settings. Language, country and
 * currency follow the machine's culture and region at startup. The card size in centimetres and
 * TargetDpi together set the crop ratio and the pixel size of the print image.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using Cards.Common.Models;

namespace Cards.Models
{
    public class Settings : ISettings
    {
        string _appVersion;

        public Settings()
        {
            // settings.json beside the exe may point the app at another print service.
            PrintServiceUrl = LocalSettings.App.Get("PrintServiceUrl") as string ?? "https://print.example/";
            ProductId = 8;
            AppId = "InstaCards WPF";
            AppPlatform = "Windows Desktop";
            PrinterId = 1;
            LangId = CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName;
            CountryId = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            // Country and currency both come from the current region, so region DE gives country
            // DE and currency EUR.
            PreferedCurrency = RegionInfo.CurrentRegion.ISOCurrencySymbol;
            GeographicId = CountryId;
            // OpenNewPhoto crops photos to this 14.5:15 width-to-height ratio.
            CardWidthInCentimeters = 14.5;
            CardHeightInCentimeters = 15.0;
            TargetDpi = 200;
            BorderWidthInCentimeters = 0.5;
            IsTest = false;
        }

        public string PrintServiceUrl { get; private set; }

        public int ProductId { get; private set; }

        public string AppId { get; private set; }

        public string AppPlatform { get; private set; }

        public bool IsTest { get; private set; }

        public string PreferedCurrency { get; private set; }

        public string GeographicId { get; private set; }

        public string CountryId { get; private set; }

        public string LangId { get; private set; }

        public int PrinterId { get; private set; }

        /// <summary>
        /// ширина 5.7 дюймов
        /// </summary>
        public double CardWidthInCentimeters { get; private set; }

        /// <summary>
        /// высота 6 дюймов
        /// </summary>
        public double CardHeightInCentimeters { get; private set; }

        public uint TargetDpi { get; private set; }

        public double BorderWidthInCentimeters { get; private set; }

        /// <summary>
        /// Returns null when the lookup fails.
        /// </summary>
        public string GetRes(string name)
        {
            try
            {
                return Properties.AppResources.ResourceManager.GetString(name);
            }
            catch 
            {
                return null;
            }
        }

        public object GetLocalSettings(string name)
        {
            return LocalSettings.Current.Get(name);
        }

        /// <summary>
        /// Each change is saved to disk at once, and a null value removes the setting.
        /// </summary>
        public void SetLocalSettings(string name, object value)
        {
            LocalSettings.Current.Set(name, value);
            LocalSettings.Current.Save();
        }

        public string AppVersion
        {
            get
            { 
                if (string.IsNullOrEmpty(_appVersion))
                    _appVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(2);

                return _appVersion;
            }
        }
    }
}
