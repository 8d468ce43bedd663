/*
 * COM dual interface listing CRL entries by count and index.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("F38C9A12-C9D1-4E6E-AAAC-F71A2BEE20AA")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface ICRLItems
	{
		int Count { get; }
		CRLItem Item(int index);
	}
}
