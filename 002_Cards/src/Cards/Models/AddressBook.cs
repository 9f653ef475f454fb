/*
 * Keeps the address book in one JSON file under AppData. The constructor reads the file if it is
 * present, and Save writes the whole list back on a pool thread.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Recipient = Cards.Common.Models.Recipient;

namespace Cards.Models
{
    /// <summary>
    /// The address book kept as JSON in AppData, loaded when created.
    /// </summary>
    public class AddressBook : Common.Models.AddressBook
    {
        private readonly string _file = Path.Combine(Paths.AppData, "addressbook.json");

        public AddressBook()
        {
            // With no file the book stays empty until ImportFromCardObjects fills it and saves it.
            if (IsExists())
                AddRange(JsonConvert.DeserializeObject<List<Recipient>>(File.ReadAllText(_file)));
        }

        public override bool IsExists()
        {
            return File.Exists(_file);
        }

        protected override Task Save()
        {
            return Task.Run(() => File.WriteAllText(_file, JsonConvert.SerializeObject(this)));
        }
    }
}
