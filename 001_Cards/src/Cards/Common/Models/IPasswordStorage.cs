/*
 * Holds one username and password pair that can be set, cleared and checked.
 */
namespace Cards.Common.Models
{
    public interface IPasswordStorage
    {
        void Set(string userName, string password);
        void Clear();
        string UserName { get; }
        string Password { get; }
        bool IsSet();
    }
}
