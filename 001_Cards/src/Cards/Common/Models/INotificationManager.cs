using System.Threading.Tasks;

namespace Cards.Common.Models
{
    /// <summary>
    /// Push channels are tied to a user, or to a user and a tile. Close with the same ids that
    /// opened the channel.
    /// </summary>
    public interface INotificationManager
    {
        /// <summary>
        /// Create channel for userId
        /// </summary>
        Task<string> OpenChannelForApplicationAsync(string userId);

        /// <summary>
        ///  Create channel for tileId
        /// </summary>
        Task<string> OpenChannelForSecondaryTileAsync(string userId, string tileId, bool isPrimary = false);

        /// <summary>
        /// Close channel and delete it from the server
        /// </summary>
        void CloseChannel(string userId, string tileId = null);
    }
}
