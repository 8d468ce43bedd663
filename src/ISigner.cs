/*
 * COM dual interface for what SignedData.Sign reads: the certificate, the include options and the
 * signed attributes.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("04591AD5-A66E-483B-BE8C-DE1BBE5F8D5C")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface ISigner
	{
		ICertificate Certificate { get; set; }
		int Options { get; set; }
		IAuthenticatedAttributes AuthenticatedAttributes { get; }
	}
}
