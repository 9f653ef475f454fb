using System.Reactive.Subjects;
using Cards.Common.Models;

namespace Cards.Common
{
    /// <summary>
    /// App-wide messages between the account, the cards and the view models.
    /// </summary>
    public static class Notifications
    {
        /// <summary>
        /// "logged", "unlogged" or "userInfoChanged".
        /// </summary>
        public static readonly Subject<string> AccountMessages = new Subject<string>();

        public static readonly Subject<CardObject> CardObjectChanged = new Subject<CardObject>();

        public static readonly Subject<CardObject> CardObjectDeleted = new Subject<CardObject>();

        public static readonly Subject<bool> NeedSync = new Subject<bool>();

        public static readonly Subject<bool> ShowTuto = new Subject<bool>();

        /// <summary>
        /// Asks the open editor to send its card again, once the account can pay for it.
        /// </summary>
        public static readonly Subject<bool> TrySendCard = new Subject<bool>();
    }
}
