namespace Cards.Common.Helpers
{
    /// <summary>
    /// The parts of a postal address.
    /// </summary>
    public enum AddressField
    {
        Name,
        Street,
        PostalCode,
        City,
        Region,
        Country
    }

    public class Country
    {
        private static readonly AddressField[] DefaultFields = { AddressField.Name, AddressField.Street, AddressField.PostalCode, AddressField.City, AddressField.Country };
        private static readonly AddressField[] RegionFields = { AddressField.Name, AddressField.Street, AddressField.City, AddressField.Region, AddressField.PostalCode, AddressField.Country };
        private static readonly AddressField[] UkFields = { AddressField.Name, AddressField.Street, AddressField.City, AddressField.PostalCode, AddressField.Country };

        /// <summary>
        /// ISO 3166 two-letter code, such as "FR".
        /// </summary>
        public string Code { get; set; }

        public string Name { get; set; }

        public string NameNoDiacritics { get; set; }

        /// <summary>
        /// The English and native names, without diacritics.
        /// </summary>
        public string AltNamesNoDiacritics { get; set; }

        /// <summary>
        /// 1 for the machine's own region, else 0; searches list heavier countries first.
        /// </summary>
        public int Weight { get; set; }

        /// <summary>
        /// The address fields in the order the country writes them.
        /// </summary>
        public AddressField[] GetFields()
        {
            switch (Code)
            {
                case "US":
                case "CA":
                case "AU":
                    return RegionFields;
                case "GB":
                    return UkFields;
                default:
                    return DefaultFields;
            }
        }
    }
}
