/*
 * Declares a dual COM collection of ICRL objects, read through Count and an index passed to Item.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("2465F544-E5E3-427D-BECD-8B05BCA71DB4")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICRLs
	{
		int Count
		{
			get;
		}

		ICRL Item(int index);
	}
}
