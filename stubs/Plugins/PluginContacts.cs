// Stand-in for Plugin.Contacts: the address book is the device folder's contacts.json, read after the Contacts permission.
// Shape: [{"FirstName":"Bo","LastName":"Ray","Phones":["555 0100"],"Emails":["bo@x.org"]}]
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Plugin.Contacts.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Plugin.Contacts.Abstractions
{
    public class Phone { public string Number { get; set; } }
    public class Email { public string Address { get; set; } }

    public class Contact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName => $"{FirstName} {LastName}".Trim();
        public List<Phone> Phones { get; set; } = new List<Phone>();
        public List<Email> Emails { get; set; } = new List<Email>();
    }

    public interface IContacts
    {
        Task<bool> RequestPermission();
        bool PreferContactAggregation { get; set; }
        IQueryable<Contact> Contacts { get; }
    }
}

namespace Plugin.Contacts
{
    public static class CrossContacts
    {
        public static IContacts Current { get; } = new FileContacts();
    }

    class FileContacts : IContacts
    {
        public async Task<bool> RequestPermission() => await PermissionsImplementation.Request("Contacts") == PermissionStatus.Granted;

        /// <summary>
        /// Stored but never read in this stub; in Plugin.Contacts it decides whether Android's
        /// aggregated contacts are returned.
        /// </summary>
        public bool PreferContactAggregation { get; set; }

        // null without the permission; empty when there is no contacts.json.
        public IQueryable<Contact> Contacts
        {
            get
            {
                if (PermissionsImplementation.Status("Contacts") != PermissionStatus.Granted) return null;
                var file = StandIn.DeviceFolder.Contacts;
                if (!File.Exists(file)) return Enumerable.Empty<Contact>().AsQueryable();
                return JArray.Parse(File.ReadAllText(file)).Select(c => new Contact
                {
                    FirstName = (string)c["FirstName"],
                    LastName = (string)c["LastName"],
                    Phones = (c["Phones"] ?? new JArray()).Select(p => new Phone { Number = (string)p }).ToList(),
                    Emails = (c["Emails"] ?? new JArray()).Select(e => new Email { Address = (string)e }).ToList(),
                }).ToList().AsQueryable();
            }
        }
    }
}
