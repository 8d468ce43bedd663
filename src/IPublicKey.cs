/*
 * Declares a dual COM view of a public key. It gives the algorithm identifier, plus an OID and
 * raw-data string for the key value and for the algorithm parameters.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("DB22DAB0-AA6A-44D4-B7CA-C96B8CF3B194")]
	[ComVisible(true)]
	public interface IPublicKey
	{
		IAsymmetricAlgorithmIdentifier AlgorithmIdentifier
		{
			get;
		}

		string KeyValueOid
		{
			get;
		}

		string KeyValueRawData
		{
			get;
		}

		string ParametersOid
		{
			get;
		}

		string ParametersRawData
		{
			get;
		}
	}
}
