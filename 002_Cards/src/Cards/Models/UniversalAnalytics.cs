/*
 * Turns each tracking call into a form-encoded Measurement Protocol hit and posts it to the
 * collect endpoint without waiting. Init supplies the tracking, client and user-agent fields, the
 * an, av and sr properties add app fields, and TrackCampaign stores campaign fields that every
 * later hit of the instance carries. Send layers the base fields, the campaign fields and the
 * call's own pairs, drops empty values, then posts on the thread pool through one shared
 * HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Cards.Common.Models;

namespace Cards.Models
{
    /// <summary>
    /// Sends each Track call as a Measurement Protocol hit, in the background; a failed hit is
    /// dropped.
    /// </summary>
    public class UniversalAnalytics : ITracker
    {
        const string CollectUrl = "https://www.google-analytics.com/collect";
        /// <summary>
        /// Created once per process, so every instance reports the same value; "N" gives 32 hex
        /// digits without hyphens.
        /// </summary>
        static readonly string _sessionId = Guid.NewGuid().ToString("N");
        static readonly HttpClient _client = new HttpClient();

        string _trackingId;
        string _clientId;
        string _userAgent;
        Dictionary<string, string> _campaign = new Dictionary<string, string>();

        /// <summary>
        /// One per run of the app.
        /// </summary>
        public string SessionId { get { return _sessionId; } }

        /// <summary>
        /// Application name, version and screen resolution, sent with every hit.
        /// </summary>
        public string an { get; set; }
        public string av { get; set; }
        public string sr { get; set; }

        /// <summary>
        /// Campaign name, from TrackCampaign.
        /// </summary>
        public string cn { get; private set; }

        public void Init(string trackingId, string clientId, string userAgent)
        {
            _trackingId = trackingId;
            _clientId = clientId;
            _userAgent = userAgent;
        }

        public void TrackApp(string screen)
        {
            Send("screenview", "cd", screen);
        }

        public void TrackAppException(string screen, string description, int isFatal = 0)
        {
            // "0" is not empty, so exf is sent on every exception hit, fatal or not.
            Send("exception", "cd", screen, "exd", description, "exf", isFatal.ToString(CultureInfo.InvariantCulture));
        }

        public void TrackAppEvent(string screen, string category, string action, string label = default(string), int value = 0)
        {
            // A value of 0 or below becomes null and is dropped in Send; value 5 is sent as "5".
            Send("event", "cd", screen, "ec", category, "ea", action, "el", label, "ev", value > 0 ? value.ToString(CultureInfo.InvariantCulture) : null);
        }

        public void TrackECommerceTransaction(string transactionId, string affiliation, decimal revenue, decimal shipping, decimal tax, string currencyCode)
        {
            // Invariant formatting sends 4.5m as "4.5" in any culture; decimal keeps its scale, so
            // 4.50m goes as "4.50".
            Send("transaction", "ti", transactionId, "ta", affiliation, "tr", Amount(revenue), "ts", Amount(shipping), "tt", Amount(tax), "cu", currencyCode);
        }

        public void TrackECommerceItem(string transactionId, string name, decimal price, int quantity, string code, string category, string currencyCode)
        {
            Send("item", "ti", transactionId, "in", name, "ip", Amount(price), "iq", quantity.ToString(CultureInfo.InvariantCulture), "ic", code, "iv", category, "cu", currencyCode);
        }

        /// <summary>
        /// Later hits carry the campaign.
        /// </summary>
        public void TrackCampaign(string campaignId, string campaignName, string campaignSource, string campaignMedium, string campaignKeyword, string campaignContent, string documentReferrer = default(string))
        {
            cn = campaignName;
            // Replaced rather than merged, so no field of an earlier campaign lingers; null
            // entries are filtered out later in Send.
            _campaign = new Dictionary<string, string>
            {
                { "ci", campaignId }, { "cn", campaignName }, { "cs", campaignSource }, { "cm", campaignMedium },
                { "ck", campaignKeyword }, { "cc", campaignContent }, { "dr", documentReferrer }
            };
        }

        public void TrackPage(string title, string url)
        {
            Send("pageview", "dt", title, "dl", url);
        }

        public void TrackEvent(string category, string action, string label = default(string), int value = 0)
        {
            TrackAppEvent(null, category, action, label, value);
        }

        static string Amount(decimal value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// pairs: name, value, name, value...; empty values are left out.
        /// </summary>
        void Send(string hitType, params string[] pairs)
        {
            // Later assignments overwrite by key, so the call's pairs beat campaign fields, which
            // beat these base fields.
            var hit = new Dictionary<string, string>
            {
                { "v", "1" }, { "tid", _trackingId }, { "cid", _clientId }, { "ua", _userAgent },
                { "an", an }, { "av", av }, { "sr", sr }, { "t", hitType }
            };
            foreach (var item in _campaign)
                hit[item.Key] = item.Value;
            // A trailing name with no value is ignored: of five strings, pairs 0-1 and 2-3 are
            // used.
            for (var i = 0; i + 1 < pairs.Length; i += 2)
                hit[pairs[i]] = pairs[i + 1];

            // Built before the background task starts, so later property or campaign changes don't
            // alter this hit.
            var values = new List<KeyValuePair<string, string>>();
            foreach (var item in hit)
                if (!string.IsNullOrEmpty(item.Value)) values.Add(item);

            // Not awaited: Send returns at once and hits may arrive out of order.
            Task.Run(async () =>
            {
                try
                {
                    // The response is not read, so an HTTP error status is dropped too.
                    await _client.PostAsync(CollectUrl, new FormUrlEncodedContent(values));
                }
                catch { }
            });
        }
    }
}
