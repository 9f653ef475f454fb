/*
 * Runs the purchase of one selected price. AddItem must come first, because Execute reads the
 * stored price. Execute asks the account service for a purchase URL, shows it in a modal browser
 * window owned by the main window, and reports the outcome. Each step is sent to the tracker, and
 * a completed purchase is also logged as an e-commerce transaction with one item.
 */
using Cards.Common.Models;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Cards.Models
{
    public class Paypal : IPayment, IDisposable
    {
        ProductPrice _price;
        readonly ISettings _settings;
        readonly IAccount _account;
        readonly ITracker _tracker;

        public Paypal()
        {
            _settings = ServiceProvider.Current.GetService<ISettings>();
            _account = ServiceProvider.Current.GetService<IAccount>();
            _tracker = ServiceProvider.Current.GetService<ITracker>();
        }

        public void AddItem(ProductPrice price)
        {
            _price = price;
            // The event value is the price rounded to a whole number, so 4.99 becomes 5.
            _tracker.TrackAppEvent("account", "paypal", "price-select", _price.Currency, (int)Math.Round(_price.GetPrice()));
        }

        public async Task<bool> Execute()
        {
            var buy = await _account.GetBuyUrl(_price.Id);
            if (buy.Status == KnownStatus.ok)
            {
                var view = new Views.PaypalWindow() { Owner = Application.Current.MainWindow };
                view.browser.Address = buy.Url;

                // Only a dialog result of true counts as a purchase; any other close is tracked as
                // a cancel.
                if (view.ShowDialog() == true)
                {
                    _tracker.TrackAppEvent("account", "paypal", "purchased", _price.Currency, (int)Math.Round(_price.GetPrice()));
                    // A new id is created locally for each purchase so the transaction and its
                    // item share it.
                    var transactionId = Guid.NewGuid().ToString("N");
                    _tracker.TrackECommerceTransaction(transactionId, null, Convert.ToDecimal(_price.GetPrice()), decimal.Zero, decimal.Zero, _price.Currency);
                    _tracker.TrackECommerceItem(transactionId, _price.Title, Convert.ToDecimal(_price.GetPrice()), 1, _price.Id.ToString(), _price.ProductName, _price.Currency);
                    return true;
                }
                else
                {
                    _tracker.TrackAppEvent("account", "paypal", "canceled");
                    return false;
                }
            }

            // Reached when the purchase URL request fails; the service's message is tracked and
            // shown to the user.
            _tracker.TrackAppException("paypal", buy.ErrMessage);
            MessageBox.Show(buy.ErrMessage, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        public void Dispose()
        {
        }
    }
}
