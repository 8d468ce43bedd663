/*
 * Declares a dual COM interface that lists card readers, selects one by name, and reports whether
 * a card is present. In IsCardInside the reader name is optional.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("12DA39D6-4DC4-4C2A-B814-CE940697908D")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICardReader
	{
		string GetCardReaders();
		int SetCardReaderName(string cardReaderName);
		int IsCardInside([Optional] object cardReaderName);
	}
}
