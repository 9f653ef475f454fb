namespace Cards.Common.Models
{
    /// <summary>
    /// Request returns a bool telling whether the other application was activated.
    /// </summary>
    public interface INavigationManager
    {
        /// <summary>
        /// Activate another application
        /// </summary>
        bool Request(string todo, object parameter = null);
    }
}
