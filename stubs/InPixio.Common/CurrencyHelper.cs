// Stand-in for the maker's currency helper, which cannot be had: only what ProductPrice calls.
using System.Globalization;

namespace InPixio.Common.Helpers
{
    public static class CurrencyHelper
    {
        public enum AppendISOCurrencySymbolStrategy
        {
            /// <summary>
            /// A space then the ISO code: "4.99 EUR".
            /// </summary>
            SP
        }

        /// <summary>
        /// The amount with two decimals in the current culture, then the ISO code.
        /// </summary>
        public static string GetFormattedAmount(double amount, string currency, AppendISOCurrencySymbolStrategy strategy)
        {
            return amount.ToString("F2", CultureInfo.CurrentCulture) + " " + currency;
        }
    }
}
