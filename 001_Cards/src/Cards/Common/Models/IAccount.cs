using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cards.Common.Models
{
    /// <summary>
    /// Account and shop operations against the server. TryLogin returns a three-state result, so
    /// callers must tell null (server unreachable) apart from false (bad credentials) and not treat
    /// both as failure.
    /// </summary>
    public interface IAccount
    {
        /// <summary>
        /// Try to log in with these username & password
        /// </summary>
        /// <param name="userName">username</param>
        /// <param name="password">encrypted password</param>
        /// <returns>
        /// true if loggin successful
        /// null is the server is unreachable
        /// false if the username/password is invalid
        /// </returns>
        Task<bool?> TryLogin(string userName, string password);

        /// <summary>
        /// Log out from, clear current crededentials
        /// </summary>
        /// <param name="isSendMessage">true (default) if send AccountMessage after the logout</param>
        void LogOut(bool isSendMessage = true);

        /// <summary>
        /// Return current userinfo from the server
        /// </summary>
        /// <param name="isForceRefresh">true to force reload from server, false - from cache</param>
        Task<UserInfo> GetUserInfo(bool isForceRefresh = false);

        /// <summary>
        /// Register a new user
        /// </summary>
        Task<BasicResponse> RegisterUser(string email, string password, string firstName, string lastName, bool newsletter);

        /// <summary>
        /// Update user information
        /// </summary>
        Task<BasicResponse> EditUser(string firstName, string lastName, string newPassword, bool newsletter);

        /// <summary>
        /// Generate the new password and send it to the user's email
        /// </summary>
        /// <param name="userName">userName</param>
        Task ResetPassword(string userName);

        /// <summary>
        /// Return all current prices
        /// </summary>
        Task<IReadOnlyList<ProductPrice>> GetPrices();

        /// <summary>
        /// Notify server that the actual payment was performed
        /// </summary>
        Task<BasicResponse> NotifyPayment(int priceId, string transactionID, double amountPaid);

        /// <summary>
        /// Get url for the CardRequest
        /// </summary>
        Task<BuyUrlResponse> GetBuyUrl(int priceId);

        /// <summary>
        /// Assignn this card to new user account
        /// </summary>
        /// <param name="giftId">gift id</param>
        Task<bool> GetGift(int giftId);

        /// <summary>
        /// Send a card to the print service
        /// </summary>
        Task<OrderResponse> SendCard(PrintJob printCardCommand);

        /// <summary>
        /// Check if user is logged in
        /// </summary>
        bool IsLogged();

        /// <summary>
        /// Current user's name or null
        /// </summary>
        string UserName { get; }
        /// <summary>
        /// Exposes the stored credential alongside UserName.
        /// </summary>
        string Password { get; }

        /// <summary>
        /// Exchanges a login code for a login response.
        /// </summary>
        Task<FacebookLoginResponse> FacebookLogin(string code);
    }
}
