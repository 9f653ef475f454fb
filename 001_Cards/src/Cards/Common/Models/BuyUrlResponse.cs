using System.Net.Http;

namespace Cards.Common.Models
{
    /// <summary>
    /// The checkout page to show for a purchase.
    /// </summary>
    public class BuyUrlResponse : BasicResponse
    {
        public string Url { get; set; }

        public BuyUrlResponse()
        {
        }

        public BuyUrlResponse(HttpRequestException excp) : base(excp)
        {
        }
    }
}
