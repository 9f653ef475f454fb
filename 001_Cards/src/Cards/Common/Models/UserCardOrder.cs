/*
 * Holds one card order from the user's account data; the URL fields are paths appended to
 * UserInfo.RootUrl.
 */
using System;

namespace Cards.Common.Models
{
    public class UserCardOrder
    {
        public int Id { get; set; }
        public int ProductId { get; set; }
        public string Ref { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? SentDate { get; set; }

        /// <summary>
        /// Any value but "sent", in any case, maps to a pending local card.
        /// </summary>
        public string Status { get; set; }
        public string ImageUrl { get; set; }
        public string ThumbUrl { get; set; }
        public string JobUrl { get; set; }
    }
}
