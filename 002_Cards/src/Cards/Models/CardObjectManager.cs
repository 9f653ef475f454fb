/*
 * Finds, loads and removes cards kept as folders under the cards parent folder in app data, using
 * the folder and file names that CardObject defines. Each folder name is a card Id. Load turns the
 * data file back into the desktop CardObject. File work runs on worker threads so callers can
 * await it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;

namespace Cards.Models
{
    public class CardObjectManager : Common.Models.ICardObjectManager
    {
        /// <summary>
        /// Any failure, from a missing file to bad JSON, yields null, so callers cannot tell a
        /// missing card from a broken one.
        /// </summary>
        public async Task<Common.Models.CardObject> Load(string id)
        {
            try
            {
                var file = Path.Combine(Paths.AppData, CardObject.ParentFolderName, id, CardObject.DataName);
                if (File.Exists(file))
                    return await Task.Factory.StartNew(() => JsonConvert.DeserializeObject<CardObject>(File.ReadAllText(file)));
                else
                    return null;
            }
            catch { return null; }
        }

        public async Task<List<string>> GetIds(string owner)
        {
            return await Task.Run<List<string>>(() =>
            {
                var path = Path.Combine(Paths.AppData, CardObject.ParentFolderName);
                if (!Directory.Exists(path))
                    return new List<string>();

                // Matches folder names that start with owner and a dash, ignoring case: owner
                // "draft" matches "Draft-1" but not "drafts-1". Names are sorted in descending
                // order.
                return Directory.GetDirectories(path)
                        .Where(f => Path.GetFileName(f).StartsWith(owner + "-", StringComparison.OrdinalIgnoreCase))
                        .OrderByDescending(f => Path.GetFileName(f))
                        .Select(f => Path.GetFileName(f)).ToList();
            });
        }

        /// <summary>
        /// Folders are deleted in parallel. A missing or locked folder faults the returned task
        /// once all deletions have finished.
        /// </summary>
        public async Task Delete(List<string> ids)
        {
            if (ids == null || ids.Count == 0)
                return;

            List<Task> actions = new List<Task>();
            foreach (var id in ids)
            {
               actions.Add(Task.Run(() => 
               {
                    Directory.Delete(Path.Combine(Paths.AppData, CardObject.ParentFolderName, id), true);
               }));
            }

            await Task.WhenAll(actions);
        }

        /// <summary>
        /// Both the data file and the thumbnail must exist.
        /// </summary>
        public async Task<bool> IsExists(string id)
        {
            return await Task.Run(() =>
            {
                var path = Path.Combine(Paths.AppData, CardObject.ParentFolderName, id);
                var json = Path.Combine(path, CardObject.DataName);
                var thumb = Path.Combine(path, CardObject.ThumbName);

                return File.Exists(json) && File.Exists(thumb);
            });
        }

        public Common.Models.CardObject CreateNew()
        {
            return new CardObject();
        }
    }
}
