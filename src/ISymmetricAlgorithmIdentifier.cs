/*
 * COM dual interface naming a symmetric algorithm by OID, key length and name, all settable.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("E893C73A-7307-4BA7-A9A6-D849C62C2607")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface ISymmetricAlgorithmIdentifier
	{
		string Oid { get; set; }
		int KeyLength { get; set; }
		string AlgorithmName { get; set; }
	}
}
