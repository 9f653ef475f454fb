using System;
using Cards.Common.Models;

namespace Cards.Models
{
    /// <summary>
    /// Reports an unhandled exception to the print service's log.
    /// </summary>
    public class CrashReport : IDisposable
    {
        public void Send(string appName, Exception exception)
        {
            // The services may not exist yet when the crash happens during start-up.
            var account = ServiceProvider.Current?.GetService<IAccount>() as Account;
            account?.SendLog(exception, appName);
        }

        public void Dispose()
        {
        }
    }
}
