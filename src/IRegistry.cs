/*
 * Declares a dual COM interface that reads, writes and deletes registry values by name. RegWrite
 * also takes the value type as a string.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("8854E8CF-4EA5-46D4-987B-A465D1C33C59")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IRegistry
	{
		string RegRead(string name);
		void RegWrite(string name, string value, string type);
		void RegDelete(string name);
	}
}
