using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Cards.Common.Models
{
    /**
     * This class allow us to sync online cards with user local cards database
     * The server API provides a list of cards order and related attributes
        * (reference, status, thumbnail url and PDF url is job is submitted)
     * If a local card exists, it checks status, else it create a new local card
     * Synchronize may be called from different entry points of the app:
     * - at start if user is logged
     * - after running print job
     * - after each user login
     **/
    public class Synchronize
    {
        // ---------------------------------------------- Implementations ---

        public async Task<bool> Do()
        {
            // When no account is logged in nothing is fetched or removed and false is returned, so
            // callers can treat false as "nothing changed".
            if (_account.IsLogged())
            {
                // The order list and RootUrl are kept in _userInfo because GetFromServer builds
                // its job and thumbnail URLs from this same response.
                _userInfo = await _account.GetUserInfo(true);
                if (_userInfo.Status != KnownStatus.ok) return false;

                var tasks = new List<Task<bool>>();
                foreach (var order in _userInfo.Orders)
                {
                    // Existence is checked one order at a time before the update or create tasks
                    // start, so the choice between them is fixed before any of them saves.
                    var exists = await CardExists(order);

                    if (exists)
                        tasks.Add(UpdateFromServer(order));
                    else
                        tasks.Add(GetFromServer(order));
                }

                // Each task catches its own exceptions and returns false, so WhenAll does not
                // throw because of a single failed order.
                var handledCards = await Task.WhenAll(tasks);

                var idsToRemove = new List<string>();
                try
                {
                    var localIds = await _cardObjectManager.GetIds(_account.UserName);

                    // Any local id with no matching order is deleted, including cards whose create
                    // step just failed; ids are compared ignoring case.
                    idsToRemove = localIds.Where(id =>
                    {
                        // Exists belongs to List<T>, so Orders must be a non-null list here; a
                        // null list throws and is only logged by the catch below.
                        return !_userInfo.Orders.Exists(
                            o => string.Compare(GetCardObjectId(o), id, StringComparison.OrdinalIgnoreCase) == 0);
                    }).ToList();

                    if (idsToRemove.Count > 0)
                        await _cardObjectManager.Delete(idsToRemove);
                }
                catch (Exception excp)
                {
                    // A failed read or delete is logged and then ignored; idsToRemove still counts
                    // toward updated even if the delete threw.
                    _tracker.TrackAppException("sync", "sync-removeCard: " + excp.Message);
                }

                // True when any order was created or changed, or any local card was chosen for
                // removal.
                bool updated = handledCards.Count(x => x) > 0 || idsToRemove.Count > 0;

                // update address book if cards have been deleted and cards have been updated or address book does not exist
                var addressBook = _serviceProvider.GetService<AddressBook>();
                // The address book is rebuilt from the cards only when something changed or it has
                // never been created.
                if (addressBook != null && (updated || !addressBook.IsExists()))
                    await addressBook.ImportFromCardObjects(_serviceProvider);

                return updated;
            }

            return false;
        }

        /**
         * Create a new card from server
         **/
        private async Task<bool> GetFromServer(UserCardOrder order)
        {
            try
            {
                //create a new card from server
                var job = await GetJobFromServer($"{_userInfo.RootUrl}{order.JobUrl}");
                // A failed download or a bad job skips this order without saving a partial card.
                if (job == null) return false;

                var card = CreateCardObjectFromPrintJob(job);
                if (card == null) return false;

                // The local id is "<UserName>-<order.Id>", for example "jane-42", so cards from
                // different accounts never share an id.
                card.JobId = order.Id.ToString();
                card.Ref = order.Ref;
                card.Id = GetCardObjectId(order);
                card.State = GetCardStatus(order.Status);
                card.CreateDate = order.CreateDate;
                card.SentDate = order.SentDate;

                // save card
                await card.Save(false);

                // download thumb (set background)
                await card.DownloadThumb(new Uri($"{_userInfo.RootUrl}{order.ThumbUrl}"));

                // The card is saved before the thumbnail download, so if the thumbnail fails the
                // card is kept but this call returns false.
                return true;
            }
            catch (Exception excp)
            {
                _tracker.TrackAppException("sync", "sync-getFromServer: " + excp.Message);
                return false;
            }
        }

        private async Task<bool> UpdateFromServer(UserCardOrder order)
        {
            try
            {
                //update existing card
                var id = GetCardObjectId(order);
                var card = await _cardObjectManager.Load(id);
                var state = GetCardStatus(order.Status);
                // Only a change of state is written; a different SentDate with the same state is
                // not saved.
                if (card.State != state)
                {
                    card.State = state;
                    // Unlike GetFromServer, the sent date is converted to local time here.
                    card.SentDate = order.SentDate?.ToLocalTime();

                    await card.Save(false);
                    return true;
                }

                return false;
            }
            catch (Exception excp)
            {
                _tracker.TrackAppException("sync", "sync-updateFromServer: " + excp.Message);
                return false;
            }
        }

        private async Task<PrintJob> GetJobFromServer(string path)
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(path))
                {
                    response.EnsureSuccessStatusCode();
                    var job = await response.Content.ReadAsAsync<PrintJob>();

                    return job;
                }
            }
            catch
            {
                // Any HTTP, status or parse error becomes null, and the caller skips the order.
                return null;
            }
        }

        private CardObject CreateCardObjectFromPrintJob(PrintJob job)
        {
            try
            {
                var card = _cardObjectManager.CreateNew();
                card.Message = job.Text;
                card.MessageAlignment = GetIntTextAlignment(job.TextAlignment);
                card.MessageFontFamily = job.FontFamily;
                // FontSize arrives as text and is parsed culture-independently; a non-integer
                // value makes the whole card null.
                card.MessageFontSize = int.Parse(job.FontSize, CultureInfo.InvariantCulture);
                card.Recipient = job.Recipient;
                card.Recipients = job.Recipients;
                card.BorderBrush = job.BorderBrush;

                return card;
            }
            catch
            {
                return null;
            }
        }

        private CardObject.StateEnum GetCardStatus(string status)
        {
            // Only "sent", in any case, maps to Sent; every other status, including null, counts
            // as Pending.
            return (string.Compare(status, "sent", StringComparison.OrdinalIgnoreCase) == 0) ? CardObject.StateEnum.Sent : CardObject.StateEnum.Pending;
        }

        /**
         * get local cardobject id from remote api data
         **/
        private string GetCardObjectId(UserCardOrder order)
        {
            return $"{_account.UserName}-{order.Id}";
        }

        /**
         * check if a card that corresponds to the given order exists
         **/
        private async Task<bool> CardExists(UserCardOrder order)
        {
            var id = GetCardObjectId(order);
            return await _cardObjectManager.IsExists(id);
        }

        /**
         * convert alignment string alignment to int
         **/
        private int GetIntTextAlignment(string strTextAlignment)
        {
            // A null alignment throws here and is caught by the caller, so the card becomes null;
            // unknown values map to 0.
            switch (strTextAlignment.ToLower())
            {
                case "left":
                    return 1;
                case "right":
                    return 2;
                case "justify":
                    return 3;
                default:
                    return 0;
            }
        }

        // ---------------------------------------------- Constructors ---

        public Synchronize(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;

            _account = serviceProvider.GetService<IAccount>();
            _cardObjectManager = serviceProvider.GetService<ICardObjectManager>();
            _tracker = serviceProvider.GetService<ITracker>();
        }

        // ---------------------------------------------- Private Members ---

        private readonly IServiceProvider _serviceProvider;
        private readonly ICardObjectManager _cardObjectManager;
        private readonly ITracker _tracker;
        private readonly IAccount _account;

        private UserInfo _userInfo;
    }
}
