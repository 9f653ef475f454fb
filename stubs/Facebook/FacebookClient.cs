// Plain stand-in for the Facebook client: only the login URL the program asks for. The sign-in
// dialog it points at is served by the stand-in print service (stubs/PrintServer) at
// /stub/facebook/dialog, on the scheme, host and port of the redirect_uri parameter.
using System;
using System.Linq;

namespace Facebook
{
    public class FacebookClient
    {
        public string AppId { get; set; }

        /// <summary>
        /// The stand-in dialog address with client_id and each of the object's properties as query
        /// parameters.
        /// </summary>
        public Uri GetLoginUrl(object parameters)
        {
            var properties = parameters.GetType().GetProperties();
            var redirectUri = new Uri(Convert.ToString(properties.Single(p => p.Name == "redirect_uri").GetValue(parameters)));
            var query = properties
                .Select(p => p.Name + "=" + Uri.EscapeDataString(Convert.ToString(p.GetValue(parameters))));
            return new Uri(redirectUri.GetLeftPart(UriPartial.Authority) + "/stub/facebook/dialog?client_id=" + Uri.EscapeDataString(AppId) + "&" + string.Join("&", query));
        }
    }
}
