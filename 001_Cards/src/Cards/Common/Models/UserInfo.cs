/*
 * Carries a user's account response: profile, credit counts, card orders and the root URL their
 * paths resolve against, plus a constructor that hands an HTTP exception to BasicResponse.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Cards.Common.Models
{
    public class UserInfo : BasicResponse
    {
        // ---------------------------------------------- Accessors ---
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public int Credits { get; set; }
        public bool Subscribe { get; set; }
        public string Name
        {
            get
            {
                // A missing first or last name leaves a stray space, which the trims remove; e.g.
                // null + " " + "Smith" gives "Smith".
                var name = FirstName + " " + LastName;
                name = name.TrimStart().TrimEnd();

                // Gives null rather than an empty string when both names are missing or blank.
                return name.Length > 0 ? name : null;
            }
        }

        // ---------------------------------------------- Constructors ---
        public UserInfo()
        {
        }

        public UserInfo(HttpRequestException excp)
            : base(excp)
        {
        }

        public int PendingCredits { get; set; }
        public int PendingCards { get; set; }
        public List<UserCardOrder> Orders { get; set; }
        public string RootUrl { get; set; }
        public int FictiveCredits
        {
            get
            {
                // Clamped at zero: e.g. 2 credits + 1 pending credit − 5 pending cards = −2,
                // reported as 0.
                return Math.Max(0, Credits + PendingCredits - PendingCards);
            }
        }
    }
}
