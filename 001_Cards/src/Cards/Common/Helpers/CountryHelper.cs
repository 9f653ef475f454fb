/*
 * Builds, on first use, the country list the app shares. Each specific culture .NET knows gives
 * its region, and regions are kept once per two-letter code. Each becomes a Country with its
 * display name, accent-free names for search, and weight 1 for the machine's own region, and the
 * list is sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Cards.Common.Helpers
{
    public static class CountryHelper
    {
        private static readonly Lazy<IReadOnlyList<Country>> _countries = new Lazy<IReadOnlyList<Country>>(LoadCountries);

        /// <summary>
        /// Every country .NET knows a specific culture for, once per ISO code, by name.
        /// </summary>
        public static IReadOnlyList<Country> Countries
        {
            get { return _countries.Value; }
        }

        private static IReadOnlyList<Country> LoadCountries()
        {
            var current = RegionInfo.CurrentRegion.TwoLetterISORegionName;

            // Cultures such as en-US and es-US give the same region, so grouping by code keeps one
            // of them; codes not made of two letters are dropped.
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new RegionInfo(c.Name))
                .Where(r => r.TwoLetterISORegionName.Length == 2 && r.TwoLetterISORegionName.All(char.IsLetter))
                .GroupBy(r => r.TwoLetterISORegionName)
                .Select(g => g.First())
                .Select(r => new Country
                {
                    Code = r.TwoLetterISORegionName,
                    Name = r.DisplayName,
                    NameNoDiacritics = RemoveDiacritics(r.DisplayName),
                    AltNamesNoDiacritics = RemoveDiacritics(r.EnglishName + " " + r.NativeName),
                    Weight = r.TwoLetterISORegionName == current ? 1 : 0
                })
                .OrderBy(c => c.Name)
                .ToList();
        }

        private static string RemoveDiacritics(string text)
        {
            // FormD splits "é" into "e" and a combining mark; dropping the marks and recomposing
            // with FormC gives "e".
            var chars = text.Normalize(NormalizationForm.FormD)
                .Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                .ToArray();
            return new string(chars).Normalize(NormalizationForm.FormC);
        }
    }
}
