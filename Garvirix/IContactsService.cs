/*
 * Contract that returns all contacts asynchronously as a list of Contact objects from the contacts
 * plugin.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Contacts;
using Plugin.Contacts.Abstractions;

namespace Garvirix
{
	public interface IContactsService
 	{
		Task<IList<Contact>> GetAllContacts();
	}
}
