/*
 * Contract for requesting notification permission, with the outcome reported as a boolean.
 */
using System.Threading.Tasks;

namespace Garvirix
{
	public interface INotificationService
	{
		Task<bool> RequestPermission();
	}
}
