using System.Net.Http;

namespace Cards.Common.Models
{
    /// <summary>
    /// The credentials the print service keeps for a Facebook account.
    /// </summary>
    public class FacebookLoginResponse : BasicResponse
    {
        public string login { get; set; }
        public string password { get; set; }

        public FacebookLoginResponse()
        {
        }

        public FacebookLoginResponse(HttpRequestException excp) : base(excp)
        {
        }
    }
}
