using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cards.Common.Models
{
    /// <summary>
    /// The addresses the user has sent cards to; the program decides where it is kept.
    /// </summary>
    public abstract class AddressBook : List<Recipient>
    {
        /// <summary>
        /// Whether the book has been saved before.
        /// </summary>
        public abstract bool IsExists();

        protected abstract Task Save();

        /// <summary>
        /// Rebuilds the book from the recipients of the logged user's cards, once per distinct
        /// address, and saves it.
        /// </summary>
        public async Task ImportFromCardObjects(IServiceProvider serviceProvider)
        {
            var account = serviceProvider.GetService<IAccount>();
            var cardObjectManager = serviceProvider.GetService<ICardObjectManager>();

            Clear();
            if (account.IsLogged())
            {
                foreach (var id in await cardObjectManager.GetIds(account.UserName))
                {
                    var card = await cardObjectManager.Load(id);
                    if (card == null) continue;

                    var recipients = new List<Recipient>(card.Recipients ?? new List<Recipient>());
                    if (card.Recipient != null) recipients.Add(card.Recipient);

                    foreach (var recipient in recipients.Where(r => !this.Any(a => IsSameAddress(a, r))))
                        Add(recipient);
                }
            }

            await Save();
        }

        private static bool IsSameAddress(IAddress a, IAddress b)
        {
            return a.Name == b.Name && a.Street == b.Street && a.City == b.City && a.Region == b.Region
                && a.PostalCode == b.PostalCode && a.CountryISO == b.CountryISO;
        }
    }
}
