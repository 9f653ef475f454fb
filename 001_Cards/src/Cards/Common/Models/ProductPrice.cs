/*
 * Price of a product at a given quantity. GetPrice uses the sale price when one is set and
 * otherwise the regular price. The string properties format amounts through CurrencyHelper when
 * Currency is non-empty.
 */
using InPixio.Common.Helpers;

namespace Cards.Common.Models
{
	public class ProductPrice
	{
		public ProductPrice()
		{
		}

		public int Id { get; set; }
		public int Quantity { get; set; }

		/// <summary>
		/// For example, SalePrice 4.99 with RegularPrice 6.99 gives 4.99, and a null SalePrice
		/// gives 6.99.
		/// </summary>
		public double GetPrice()
		{
			if ( !this.SalePrice.HasValue )
				return RegularPrice;

			return this.SalePrice.Value;
		}

		public string PriceStr
		{
			get
			{
				// With no currency the number is printed with the current culture and no currency
				// symbol.
				if ( string.IsNullOrEmpty( Currency ) )
					return GetPrice().ToString();

				return CurrencyHelper.GetFormattedAmount( GetPrice(), Currency,
					CurrencyHelper.AppendISOCurrencySymbolStrategy.SP );
			}
		}

		public string Currency { get; set; }

		public int ProductId { get; set; }
		public string ProductName { get; set; }

		public string CountryIso { get; set; }

		public string Title { get; set; }
		public string Description { get; set; }

		public string RegularPriceStr
		{
			get
			{
				if ( string.IsNullOrEmpty( Currency ) )
					return RegularPrice.ToString();

				return CurrencyHelper.GetFormattedAmount( RegularPrice, Currency,
					CurrencyHelper.AppendISOCurrencySymbolStrategy.SP );
			}
		}

		public double RegularPrice { get; set; }

		public bool HasSalePrice
		{
			get
			{
				return SalePrice.HasValue;
			}
		}

		public string SalePriceStr
		{
			get
			{
				// Unlike PriceStr, this returns null instead of a bare number when Currency is
				// empty, and also when there is no sale price.
				if ( !this.SalePrice.HasValue || string.IsNullOrEmpty( Currency ) )
					return null;

				return CurrencyHelper.GetFormattedAmount( this.SalePrice.Value, Currency,
					CurrencyHelper.AppendISOCurrencySymbolStrategy.SP );
			}
		}

		public double? SalePrice { get; set; }

		public int GiftId { get; set; }

		public bool IsGift
		{
			get
			{
				// A GiftId of zero or below means the price is not a gift.
				return ( this.GiftId > 0 );
			}
		}

		public bool IsNotEnough { get; set; }
	}
}
