// Plain stand-in for the Facebook client: only the login URL the program asks for.
using System;
using System.Linq;

namespace Facebook
{
    public class FacebookClient
    {
        public string AppId { get; set; }

        /// <summary>
        /// The OAuth dialog address with client_id and each of the object's properties as query
        /// parameters.
        /// </summary>
        public Uri GetLoginUrl(object parameters)
        {
            var query = parameters.GetType().GetProperties()
                .Select(p => p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.GetValue(parameters))));
            return new Uri("https://www.facebook.com/dialog/oauth?client_id=" + Uri.EscapeDataString(AppId) + "&" + string.Join("&", query));
        }
    }
}
