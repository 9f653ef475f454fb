using System;
using System.Net.Http;
using System.Threading.Tasks;
using Cards.Common.Models;
using Microsoft.Win32;

namespace Cards.Models
{
    /// <summary>
    /// The free credits a registered serial number may give: the serial is read from the registry
    /// key named by the app setting "RegKey", and only the print service can accept it.
    /// </summary>
    public class SerialNumOffer : IDisposable
    {
        const string SerialValueName = "SerialNumber";
        readonly HttpClient _client = new HttpClient();
        readonly ISettings _settings = ServiceProvider.Current.GetService<ISettings>();
        readonly IAccount _account = ServiceProvider.Current.GetService<IAccount>();

        public SerialNumOffer()
        {
            _client.BaseAddress = new Uri(_settings.PrintServiceUrl);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>
        /// Whether the print service accepts this machine's serial; false without one.
        /// </summary>
        public async Task<bool> CheckSerials()
        {
            var serial = GetSerial();
            if (serial == null) return false;

            try
            {
                var content = new { appID = _settings.AppId, appVersion = _settings.AppVersion, appPlatform = _settings.AppPlatform, serial = serial };
                var response = await _client.PostAsJsonAsync(new Uri("/api/cards/CheckSerial", UriKind.Relative), content);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsAsync<bool>();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the print service to credit userName's account for this machine's serial.
        /// </summary>
        public async Task<bool> CreditSerial(string userName)
        {
            var serial = GetSerial();
            if (serial == null) return false;

            try
            {
                var content = new { appID = _settings.AppId, appVersion = _settings.AppVersion, appPlatform = _settings.AppPlatform, login = userName, pass = _account.Password, serial = serial };
                var response = await _client.PostAsJsonAsync(new Uri("/api/cards/CreditSerial", UriKind.Relative), content);
                response.EnsureSuccessStatusCode();
                return (await response.Content.ReadAsAsync<BasicResponse>()).Status == KnownStatus.ok;
            }
            catch
            {
                return false;
            }
        }

        string GetSerial()
        {
            var regKey = LocalSettings.App.Get("RegKey") as string;
            if (regKey == null) return null;

            return (Registry.LocalMachine.GetXValue(regKey, SerialValueName) ?? Registry.CurrentUser.GetXValue(regKey, SerialValueName)) as string;
        }
    }
}
