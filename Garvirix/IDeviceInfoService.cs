/*
 * Contract exposing the application's version as a read-only string.
 */
using Prism.Commands;

namespace Garvirix
{
	public interface IDeviceInfoService
	{
		string AppVersion { get; }
	}
}
