/*
 * Declares a dual COM interface that opens a certificate store by integer location, name and open
 * mode, and then exposes its certificates.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("8C3B4FCF-19E5-44AC-BD18-5653BA377485")]
	public interface IStore
	{
		/// <summary>
		/// The fixed DispIds 1 and 2 keep the dispatch numbers that late-bound callers use stable.
		/// </summary>
		[DispId(1)]
		void Open(int storeLocation, string storeName, int openMode);
		[DispId(2)]
		Certificates Certificates
		{
			get;
		}
	}
}
