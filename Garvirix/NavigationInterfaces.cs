/*
 * Two navigation contracts: one with four asynchronous navigation actions, and one exposing a
 * settable array of breadcrumb bindings.
 */
using System.Threading.Tasks;
using Prism.Commands;
using Garvirix.Models;

namespace Garvirix
{
	public interface IImplementsNavigationActions
	{
		Task NavigateHome();
		Task NavigateProfile();
		Task NavigateInvite();
		Task NavigateNotifications();
	}
	public interface IImplementsNavigationTemplate
	{
		BreadcrumbBinding[] Breadcrumbs { get; set; }
	}
}
