/*
 * Holds one addressee's fields and raises PropertyChanged on each change so bound editors refresh.
 * The country code is looked up in the shared country list, and the country found gives the
 * display name, the field order, the validity check and the printed address lines.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Cards.Common.Helpers;

namespace Cards.Common.Models
{
    /// <summary>
    /// A card's addressee; bound to the address fields of the editor.
    /// </summary>
    public class Recipient : IAddress, INotifyPropertyChanged
    {
        private string _name;
        private string _street;
        private string _city;
        private string _region;
        private string _postalCode;
        private string _countryISO;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get { return _name; } set { Set(ref _name, value); } }

        public string Street { get { return _street; } set { Set(ref _street, value); } }

        public string City { get { return _city; } set { Set(ref _city, value); } }

        public string Region { get { return _region; } set { Set(ref _region, value); } }

        public string PostalCode { get { return _postalCode; } set { Set(ref _postalCode, value); } }

        public string CountryISO
        {
            get { return _countryISO; }
            set
            {
                // Country is computed from CountryISO and has no setter to raise it, so raising it
                // here keeps bindings to Country current.
                Set(ref _countryISO, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Country)));
            }
        }

        /// <summary>
        /// The name of the country CountryISO codes, null for an unknown code.
        /// </summary>
        public string Country
        {
            get { return GetCountryInfo()?.Name; }
        }

        public Helpers.Country GetCountryInfo()
        {
            // Matching ignores case, so "fr" finds FR; a code absent from the list, null included,
            // gives null.
            return CountryHelper.Countries.FirstOrDefault(c => string.Equals(c.Code, CountryISO, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The country is known and every field it writes is filled, Region excepted.
        /// </summary>
        public bool IsValid()
        {
            var country = GetCountryInfo();
            // Region is optional even where the country writes it (US, CA, AU); Country is skipped
            // because the lookup already found it. E.g. a US recipient with an empty PostalCode
            // fails, and one with an empty Region passes.
            return country != null && country.GetFields()
                .Where(f => f != AddressField.Region && f != AddressField.Country)
                .All(f => !string.IsNullOrWhiteSpace(GetField(f)));
        }

        /// <summary>
        /// The filled fields in the country's order, one a line.
        /// </summary>
        public string ToFormattedAddress()
        {
            // An unknown code falls back to a Country with no code, which takes the default field
            // order; its Country line is null and is filtered out.
            var country = GetCountryInfo() ?? new Helpers.Country();
            var lines = country.GetFields().Select(GetField).Where(v => !string.IsNullOrWhiteSpace(v));
            return string.Join("\n", lines);
        }

        private string GetField(AddressField field)
        {
            switch (field)
            {
                case AddressField.Name: return Name;
                case AddressField.Street: return Street;
                case AddressField.PostalCode: return PostalCode;
                case AddressField.City: return City;
                case AddressField.Region: return Region;
                // Reached for AddressField.Country, the only enum value not handled above.
                default: return Country;
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling setter's property name, e.g. "City".
        /// </summary>
        private void Set(ref string field, string value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
