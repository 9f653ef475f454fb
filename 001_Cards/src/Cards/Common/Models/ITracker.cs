/*
 * Records analytics for app screens, exceptions, events, e-commerce transactions with their line
 * items, campaigns and page views. The screen-based methods take a screen name first, while
 * TrackEvent and TrackPage take none.
 */
namespace Cards.Common.Models
{
    public interface ITracker
    {
        /// <summary>
        /// Identifies this run of the app; the price request sends it to the server.
        /// </summary>
        string SessionId { get; }

        void TrackApp(string screen);

        /// <summary>
        /// isFatal is an int, not a bool; the default of zero leaves the exception non-fatal.
        /// </summary>
        void TrackAppException(string screen, string description, int isFatal = 0);

        void TrackAppEvent(string screen, string category, string action, string label = default(string), int value = 0);

        void TrackECommerceTransaction(string transactionId, string affiliation, decimal revenue, decimal shipping, decimal tax, string currencyCode);

        /// <summary>
        /// An item goes with its transaction through the same transactionId passed to
        /// TrackECommerceTransaction.
        /// </summary>
        void TrackECommerceItem(string transactionId, string name, decimal price, int quantity, string code, string category, string currencyCode);
        string cn { get; }

        void TrackCampaign(string campaignId, string campaignName, string campaignSource, string campaignMedium, string campaignKeyword, string campaignContent, string documentReferrer = default(string));

        void TrackPage(string title, string url);
        void TrackEvent(string category, string action, string label = default(string), int value = 0);
    }
}
