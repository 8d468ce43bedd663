/*
 * Declares a dual COM interface of nine read-only flags, one per certificate key-usage bit. They
 * include certificate signing, CRL signing, data and key encipherment, key agreement and
 * non-repudiation.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	[Guid("1A08445C-9339-462A-A0F2-35644097BDE3")]
	public interface IKeyUsage
	{
		bool IsKeyCertSignEnabled
		{
			get;
		}

		bool IsCRLSignEnabled
		{
			get;
		}

		bool IsDataEnciphermentEnabled
		{
			get;
		}

		bool IsDigitalSignatureEnabled
		{
			get;
		}

		bool IsNonRepudationEnabled
		{
			get;
		}

		bool IsKeyEnciphermentEnabled
		{
			get;
		}

		bool IsKeyAgreementEnabled
		{
			get;
		}

		bool IsEncipherOnlyEnabled
		{
			get;
		}

		bool IsDecipherOnlyEnabled
		{
			get;
		}
	}
}
