/*
 * Declares the dual COM signed-data interface. It has read-write Content, a certificate
 * collection, Sign with a Signer, Verify returning an integer, and add, remove and list operations
 * for attached CRLs.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("9155B0DE-A203-44F6-A0FA-0A71CDA2CBA9")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface ISignedData
	{
		string Content
		{
			get;
			set;
		}

		ICertificates Certificates
		{
			get;
		}

		string Sign(Signer signer, [Optional] object detached, [Optional] object verifyCert);
		int Verify(string sign, [Optional] object detached, [Optional] object verifyCert);
		void AddCRL(CRL crl);
		void RemoveCRL(CRL crl);
		ICRLs GetCRLs();
	}
}
