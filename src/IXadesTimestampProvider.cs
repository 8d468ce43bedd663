/*
 * Empty COM dual interface with a fixed GUID; it exposes no members.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("FC5618AD-02D5-4FFC-828B-E900ED417CDC")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IXadesTimestampProvider
	{

	}
}
