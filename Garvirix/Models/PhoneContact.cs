/*
 * Plain contact record; Name joins first and last name with one space.
 */
namespace Garvirix.Models
{
    public class PhoneContact
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Name => $"{FirstName} {LastName}";

        public string PhoneNumber { get; set; }
    }
}
