/*
 * Acts as a process-wide lookup of services keyed by type. The constructor builds one shared
 * instance per registered type, and GetService hands that instance back. An IPayment request is
 * the exception: it gets a new object on every call. Initialize must run before Current is read,
 * otherwise Current stays null.
 */
#region Using directives

using System;
using System.Collections.Generic;
using Cards.Models;
using Cards.Common.Models;
using Cards.Common.ViewModels;

#endregion

namespace Cards
{
    public class ServiceProvider : IServiceProvider
    {
        public static ServiceProvider Current { get; private set; }

        /// <summary>
        /// Repeated calls keep the first instance, so all callers share one provider.
        /// </summary>
        public static void Initialize()
        {
            if (Current == null)
                Current = new ServiceProvider();
        }

        private Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public ServiceProvider()
        {
            _instances.Add(typeof(ISettings), new Settings());
            _instances.Add(typeof(IPasswordStorage), new PasswordStorage());
            _instances.Add(typeof(ITracker), new Tracker(this));
            _instances.Add(typeof(ICardObjectManager), new CardObjectManager());
            _instances.Add(typeof(INavigationManager), new NavigationManager());
            _instances.Add(typeof(IUIManager), new UIManager());
            _instances.Add(typeof(IAccount), new Common.Models.Account(this));
            _instances.Add(typeof(Common.Models.AddressBook), new Models.AddressBook());
        }

        public object GetService(Type serviceType)
        {
            if (_instances.ContainsKey(serviceType))
                return _instances[serviceType];

            // This type is not cached: each IPayment request returns a new object, unlike the
            // dictionary entries.
            if (serviceType == typeof(IPayment))
                return new Paypal();

            return null;
        }
    }
}
