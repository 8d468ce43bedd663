/*
 * Declares a dual COM interface for one revocation entry: the revoked serial number, the
 * revocation date as a string, and an integer reason code.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("600076D8-CD01-418E-858F-D4342D8D9E99")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface ICRLItem
	{
		string CertSerialNumber
		{
			get;
		}

		string RevocationDate
		{
			get;
		}

		int ReasonCode
		{
			get;
		}
	}
}
