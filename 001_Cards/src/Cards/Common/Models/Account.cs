using Cards.Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Cards.Common.Models
{
    public class Account : IAccount, IDisposable
    {
        protected readonly ISettings _settings;
        protected readonly IPasswordStorage _passwordStorage;
        protected readonly ITracker _tracker;
        protected readonly HttpClient _client;
        /// <summary>
        /// Static, so the cached profile is shared by every Account instance, and LogOut on any one
        /// of them clears it for all.
        /// </summary>
        private static UserInfo _userInfoCache;

        public Account(IServiceProvider serviceProvider)
        {
            _settings = serviceProvider.GetService<ISettings>();
            _passwordStorage = serviceProvider.GetService<IPasswordStorage>();
            _tracker = serviceProvider.GetService<ITracker>();
            // This instance creates and owns the client, so Dispose releases it. Every call below
            // posts to a path relative to PrintServiceUrl.
            _client = new HttpClient();
            _client.BaseAddress = new Uri(_settings.PrintServiceUrl);
            // This timeout applies to every request made through this client, not only print
            // orders. A slow call can keep a caller waiting up to five minutes.
            _client.Timeout = TimeSpan.FromSeconds(300); //In case it takes a lot of time to add a print job to the database -> useful to see is there is resource problems on the server
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>
        /// Handles the login to the server, returns true if login is successfull, false if not, and null if an error occured (offline etc.)
        /// </summary>
        /// <param name="userName">userName of the account</param>
        /// <param name="password">password</param>
        public async Task<bool?> TryLogin(string userName, string password)
        {
            HttpResponseMessage response;

            try
            {
                var content = new
                {
                    login = userName,
                    pass = password,
                    appID = _settings.AppId,
                    appVersion = _settings.AppVersion,
                    appPlatform = _settings.AppPlatform
                };

                // Credentials go in the JSON body, not in a header. Each call below sends them
                // again because the server keeps no session here.
                response = await _client.PostAsJsonAsync(new Uri("/api/cards/LoginUser", UriKind.Relative), content);
                response.EnsureSuccessStatusCode();
            }
            catch //offline
            {
                // Any failure, including a non-success status, returns null, so callers can tell
                // "could not reach the server" apart from a false "wrong credentials".
                return null;
            }

            var isLogged = await response.Content.ReadAsAsync<bool>();
            // Stored credentials and the cached profile are cleared before the result is checked.
            // A rejected login therefore also ends any earlier session, without sending
            // "unlogged".
            LogOut(false);

            if (isLogged == true)
            {
                // Credentials must be stored before GetUserInfo runs. GetUserInfo returns null
                // when nothing is stored, and it reads the login and password from storage.
                _passwordStorage.Set(userName, password);
                await GetUserInfo(true);
                // Sent only after the profile refresh, so listeners that react to "logged" find
                // the new profile already cached.
                Notifications.AccountMessages.OnNext("logged");
            }
            return isLogged;
        }
        
        /// <summary>
        /// Unlogs the user
        /// </summary>
        /// <param name="isSendMessage">false to not send an "unlogged" message</param>
        public void LogOut(bool isSendMessage = true)
        {
            _passwordStorage.Clear();
            // Forces the next GetUserInfo to query the server instead of returning the previous
            // user's profile.
            _userInfoCache = null;

            if (isSendMessage)
            {
                Notifications.AccountMessages.OnNext("unlogged");
            }
        }

        public string UserName { get { return _passwordStorage.UserName; } }
        public string Password { get { return _passwordStorage.Password; } }

        /// <summary>
        /// Returns true or false if the user are logged or not
        /// </summary>
        public bool IsLogged()
        {
            // Being logged in only means credentials are stored. They are not checked against the
            // server here.
            return _passwordStorage.IsSet();
        }

        /// <summary>
        /// Returns null when logged out, and the cached profile unless isForceRefresh is true or
        /// nothing is cached yet.
        /// </summary>
        public async Task<UserInfo> GetUserInfo(bool isForceRefresh = false)
        {
            if (!IsLogged())
            {
                return null;
            }

            if (_userInfoCache == null || isForceRefresh)
            {
                HttpResponseMessage response;

                try
                {
                    var content = new
                    {
                        appID = _settings.AppId,
                        appVersion = _settings.AppVersion,
                        appPlatform = _settings.AppPlatform,
                        isTest = _settings.IsTest,
                        login = UserName,
                        password = Password,
                        lang = _settings.LangId,
                        productId = _settings.ProductId
                    };

                    response = await _client.PostAsJsonAsync(new Uri("/api/cards/UserInfo", UriKind.Relative), content);
                    response.EnsureSuccessStatusCode();
                }
                catch (HttpRequestException e) //Should be a 401
                {
                    return new UserInfo(e);
                }

                UserInfo userInfo = await response.Content.ReadAsAsync<UserInfo>();

                // Only an ok response replaces the cache. A non-ok profile is still returned, but
                // the older cached one stays in place.
                if (userInfo.Status == KnownStatus.ok)
                {
                    _userInfoCache = userInfo;
                    // The display name is also kept in local settings, so it stays available
                    // outside this cache.
                    _settings.SetLocalSettings("Name", userInfo == null ? null : userInfo.Name);
                }

                // Raised after every server round trip, even when the status was not ok and the
                // cache was left unchanged.
                Notifications.AccountMessages.OnNext("userInfoChanged");
                return userInfo;
            }

            return _userInfoCache;
        }

        public async Task<BasicResponse> RegisterUser(string email, string password, string firstName, string lastName, bool newsletter)
        {
            HttpResponseMessage response;

            try
            {
                var content = new
                {
                    appID = _settings.AppId,
                    appVersion = _settings.AppVersion,
                    appPlatform = _settings.AppPlatform,
                    lang = _settings.LangId,
                    email = email,
                    pass = password,
                    newsletter = newsletter,
                    firstName = firstName,
                    lastName = lastName,
                    geoloc = _settings.GeographicId
                };

                response = await _client.PostAsJsonAsync(new Uri("/api/cards/RegisterUser", UriKind.Relative), content);
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException e) //Can be a 401 due to wrong email or conflict due to existing account
            {
                return new BasicResponse(e);
            }

            var result = await response.Content.ReadAsAsync<BasicResponse>();

            if (result.Status == KnownStatus.ok)
            {
                // Registering signs the user in with the new email as login, following the same
                // order as TryLogin.
                _passwordStorage.Set(email, password);
                await GetUserInfo(true);
                Notifications.AccountMessages.OnNext("logged");
            }

            return result;
        }

        public async Task<BasicResponse> EditUser(string firstName, string lastName, string newPassword, bool newsletter)
        {
            HttpResponseMessage response;

            try
            {
                var content = new
                {
                    appID = _settings.AppId,
                    appVersion = _settings.AppVersion,
                    appPlatform = _settings.AppPlatform,
                    login = UserName,
                    pass = Password,
                    lang = _settings.LangId,
                    newsletter = newsletter,
                    firstName = firstName,
                    lastName = lastName,
                    newPass = newPassword
                };
                response = await _client.PostAsJsonAsync(new Uri("/api/cards/EditUser", UriKind.Relative), content);
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException e) //Can be a 401 due to wrong email or conflict due to existing account
            {
                return new BasicResponse(e);
            }

            var result = await response.Content.ReadAsAsync<BasicResponse>();

            if (result.Status == KnownStatus.ok)
            {
                // The login is unchanged, so only the password entry is replaced. The current
                // session stays valid without calling TryLogin again.
                if (!string.IsNullOrWhiteSpace(newPassword)) //if empty then password has not changed -> dont have to store the pass again or login again
                {
                    _passwordStorage.Set(UserName, newPassword);
                }
                await GetUserInfo(true); //to refresh the userinfo, even if not logged again, in case the language has changed and userinfo request depends on it;
            }

            return result;
        }

        /// <summary>
        /// Gets prices given the logged user and the current settings (productId, country for sales office etc.)
        /// </summary>
        /// <returns>List of prices, null if it fails</returns>
        public async Task<IReadOnlyList<ProductPrice>> GetPrices()
        {
            HttpResponseMessage response;

            try
            {
                var content = new
                {
                    appID = _settings.AppId,
                    appVersion = _settings.AppVersion,
                    appPlatform = _settings.AppPlatform,
                    lang = _settings.LangId,
                    productId = _settings.ProductId,
                    countryId = _settings.CountryId,
                    currency = _settings.PreferedCurrency,
                    login = UserName,
                    pass = Password,
                    sessionId = _tracker.SessionId
                };

                // The session id lets the server tie the price request to the tracked session.
                response = await _client.PostAsJsonAsync(new Uri("/api/cards/ProductPrices", UriKind.Relative), content);
                response.EnsureSuccessStatusCode();
            }
            catch
            {
                return null;
            }

            return await response.Content.ReadAsAsync<List<ProductPrice>>();
        }

        /// <summary>
        /// Recommanded to use the full pipeline with PrintJobFileSystemExtension.SendCard
        /// </summary>
        /// <param name="printCardCommand">printjob describing what to print, where and how much</param>
        /// <returns>OK/KO and basic description error or null if an exception occured</returns>
        public async Task<OrderResponse> SendCard(PrintJob printCardCommand)
        {
            { 
                printCardCommand.Login = UserName;
                printCardCommand.Password = Password;

                HttpResponseMessage response;

                try
                {
                    response = await _client.PostAsJsonAsync(new Uri("/api/cards/OrderPrintJob", UriKind.Relative), printCardCommand);
                    response.EnsureSuccessStatusCode();
                }
                catch (HttpRequestException e) //Can be a 401 due to wrong email or conflict due to existing account
                {
                    return new OrderResponse(e);
                }

                var result = await response.Content.ReadAsAsync<OrderResponse>();

                if (result.Status == KnownStatus.ok)
                {
                    // The cached profile is refreshed after a successful order so that it reflects
                    // the new order.
                    await GetUserInfo(true);
                }

                return result;
            }
        }

        /// <summary>
        /// Notifies the payment to the server once payment is received by PayPal
        /// </summary>
        /// <param name="priceId">Id of the price object</param>
        /// <param name="transactionID">transation ID of the paypal purchase</param>
        /// <param name="amountPaid">amound received by paypal, server will check this against the one it knows because price could change without the user knowing and we have to protect it from hacking</param>
        /// <returns>OK/KO and basic description error or null if an exception occured</returns>
        public async Task<BasicResponse> NotifyPayment(int priceId, string transactionID, double amountPaid)
        {
            HttpResponseMessage response;

            try
            {
                var content = new
                {
                    appID = _settings.AppId,
                    appVersion = _settings.AppVersion,
                    appPlatform = _settings.AppPlatform,
                    login = UserName,
                    pass = Password,
                    lang = _settings.LangId,
                    priceId = priceId,
                    transactionID = transactionID,
                    amountPaid = amountPaid
                };

                response = await _client.PostAsJsonAsync(new Uri("/api/cards/NotifyPayment", UriKind.Relative), content);
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException e) //Can be a 401 due to wrong email or conflict due to existing account
            {
                return new BasicResponse(e);
            }

            // The returned status tells whether the server accepted the payment, including its own
            // check of amountPaid.
            var result = await response.Content.ReadAsAsync<BasicResponse>();

            return result;
        }

        public async Task<BuyUrlResponse> GetBuyUrl(int priceId)
        {
            HttpResponseMessage response;

            try
            {
                var content = new
                {
                    appID = _settings.AppId,
                    appVersion = _settings.AppVersion,
                    appPlatform = _settings.AppPlatform,
                    login = UserName,
                    pass = Password,
                    lang = _settings.LangId,
                    isTest = _settings.IsTest,
                    sendBackSuccessInfo = true,
                    priceId = priceId,
                    countryId = _settings.CountryId
                };

                response = await _client.PostAsJsonAsync(new Uri("/api/cards/PayPalExpressCheckout", UriKind.Relative), content);
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException e) //Can be a 401 due to wrong email or conflict due to existing account
            {
                return new BuyUrlResponse(e);
            }

            var result = await response.Content.ReadAsAsync<BuyUrlResponse>();

            return result;
        }

        /// <summary>
        /// The outcome is not reported. HTTP errors are swallowed, so callers cannot tell whether
        /// the reset email was requested.
        /// </summary>
        public async Task ResetPassword(string userName)
        {
            try
            {
                var content = new
                {
                    lang = _settings.LangId,
                    appID = _settings.AppId,
                    appVersion = _settings.AppVersion,
                    appPlatform = _settings.AppPlatform,
                    login = userName
                };
                HttpResponseMessage responseMessage = await _client.PostAsJsonAsync(new Uri("/api/cards/ResetPassword", UriKind.Relative), content);
                responseMessage.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException)
            {
                //Not OK, probably offline
            }
        }

        /// <summary>
        /// Send an entry to the log on the server
        /// </summary>
        /// <param name="excp"></param>
        /// <param name="comments"></param>
        public async void SendLog(Exception excp, string comments = null)
        {
            // The ?. operators allow a null exception, so this can send a comment-only entry. The
            // stack trace is sent in the innerInnerMessage field.
            var content = new
            {
                appID = _settings.AppId,
                appVersion = _settings.AppVersion,
                appPlatform = _settings.AppPlatform,
                lang = _settings.LangId,
                geolocId = _settings.CountryId,
                login = UserName,
                type = excp?.GetType().ToString(), //actual type and not base type name only
                message = excp?.Message,
                innerMessage = excp?.InnerException?.Message,
                innerInnerMessage = excp?.StackTrace,
                comments = comments
            };

            try
            {
                // The response status is not checked. A server-side rejection is ignored just like
                // a network failure.
                await _client.PostAsJsonAsync(new Uri("/api/cards/log", UriKind.Relative), content); //we don't care if it failed to log
            }
            catch
            {

            }
        }
        
        public async Task<bool> GetGift(int giftId)
        {
            HttpResponseMessage response;

            try
            {
                var content = new
                {
                    appID = _settings.AppId,
                    appVersion = _settings.AppVersion,
                    appPlatform = _settings.AppPlatform,
                    lang = _settings.LangId,
                    geolocId = _settings.CountryId,
                    productId = _settings.ProductId,
                    login = UserName,
                    pass = Password,
                    giftId = giftId
                };

                response = await _client.PostAsJsonAsync(new Uri("/api/cards/Gift", UriKind.Relative), content);
                response.EnsureSuccessStatusCode();
            }
            catch
            {
                // False here covers both network or HTTP failure and a server refusal. Callers
                // cannot distinguish the two.
                return false;
            }

            var result = await response.Content.ReadAsAsync<BasicResponse>();

            if (result.Status == KnownStatus.ok)
            {
                return true; //Reward has been added to the user, we can notify it
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// To login with facebook
        /// </summary>
        /// <param name="code">oAuth code send by Facebook</param>
        /// <returns></returns>
        public async Task<FacebookLoginResponse> FacebookLogin(string code)
        {
            HttpResponseMessage response;

            try
            {
                var content = new
                {
                    facebookToken = code,
                    appID = _settings.AppId,
                    appVersion = _settings.AppVersion,
                    appPlatform = _settings.AppPlatform,
                    lang = _settings.LangId,
                    geoloc = _settings.GeographicId,
                    isTest = _settings.IsTest
                };

                response = await _client.PostAsJsonAsync(new Uri("/api/cards/FbLogin", UriKind.Relative), content);
                response.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException e)
            {
                return new FacebookLoginResponse(e);
            }

            var result = await response.Content.ReadAsAsync<FacebookLoginResponse>();

            // The server returns a login and password for the Facebook account. They are stored
            // like any other credentials, so later calls authenticate the same way as a password
            // login.
            if (result.Status == KnownStatus.ok)
            {
                _passwordStorage.Set(result.login, result.password);
                await GetUserInfo(true);
                Notifications.AccountMessages.OnNext("logged");
            }

            return result;
        }
    }
}
