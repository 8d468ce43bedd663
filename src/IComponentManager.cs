/*
 * Declares a dual COM interface whose single member returns a version string.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("6444EEAD-C61A-49A7-B5C0-C5044D1A7BCE")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IComponentManager
	{
		string GetVersion();
	}
}
