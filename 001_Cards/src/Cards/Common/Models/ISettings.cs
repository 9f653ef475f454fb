/*
 * Read-only application configuration: print service and product identifiers, locale and currency,
 * card size and border in centimeters with a target DPI, plus string resources and a name-keyed
 * local settings store.
 */
namespace Cards.Common.Models
{
    public interface ISettings
    {
        string PrintServiceUrl { get; }
        int ProductId { get; }
        string AppId { get; }
        bool IsTest { get; }
        string GeographicId { get; }
        string CountryId { get; }
        string LangId { get; }
        int PrinterId { get; }
        string PreferedCurrency { get; }
        double CardWidthInCentimeters { get; }
        double CardHeightInCentimeters { get; }
        uint TargetDpi { get; }
        double BorderWidthInCentimeters { get; }

        string GetRes(string name);
        /// <summary>
        /// Returns object, so the value must be cast back to the type written through
        /// SetLocalSettings.
        /// </summary>
        object GetLocalSettings(string name);
        void SetLocalSettings(string name, object value);

        string AppVersion { get; }
        string AppPlatform { get; }
    }
}
