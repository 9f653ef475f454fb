using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cards.Common.Models
{
    /// <summary>
    /// Storage for saved cards by id. Load reports a missing or unreadable id through an exception,
    /// so call IsExists first when absence is normal. CreateNew returns synchronously.
    /// </summary>
    public interface ICardObjectManager
    {
        /// <summary>
        /// Try to Load CardObject with an id
        /// </summary>
        /// <returns>CardObject or Exception</returns>
        Task<CardObject> Load(string id);

        /// <summary>
        /// Build a list of CardObject ids for the owner
        /// </summary>
        Task<List<string>> GetIds(string owner);

        /// <summary>
        /// Delete CardObjects from the storage
        /// </summary>
        Task Delete(List<string> ids);

        /// <summary>
        /// Check if CardObject exists with the id
        /// </summary>
        Task<bool> IsExists(string id);

        /// <summary>
        /// Create a new CardObject
        /// </summary>
        CardObject CreateNew();
    }
}
