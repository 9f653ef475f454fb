namespace Cards.Common.Models
{
    /// <summary>
    /// Postal address of a card recipient. Country is read-only, while CountryISO can be set, so
    /// Country is expected to follow from CountryISO.
    /// </summary>
    public interface IAddress
    {
        /// <summary>
        /// Recepient's name
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Street address
        /// </summary>
        string Street { get; set; }
        /// <summary>
        /// City of residency
        /// </summary>
        string City { get; set; }
        /// <summary>
        /// State/Region/Locality
        /// </summary>
        string Region { get; set; }
        /// <summary>
        /// Postal/ZIP code
        /// </summary>
        string PostalCode { get; set; }
        /// <summary>
        /// Country
        /// </summary>
        string Country { get; }
        /// <summary>
        /// Short code of a country as sct in settings
        /// </summary>
        string CountryISO { get; set; }
    }
}
