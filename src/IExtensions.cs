/*
 * COM dual interface listing extensions by count and index.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("F3FD4CFF-5DBF-48EF-8DEE-E96BCFEDB106")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IExtensions
	{
		int Count { get; }
		IExtension Item(int index);
	}
}
