/*
 * Declares the dual COM view of a revocation list: its issuer, validity dates and serial number as
 * strings, and its entries as ICRLItems. Its methods import Base64 data, load from a URL with an
 * optional timeout, and test an object against the list.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("2284CFC7-10FC-4859-B588-76D3740D2552")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface ICRL
	{
		string IssuerName
		{
			get;
		}

		string ValidFromDate
		{
			get;
		}

		string ValidToDate
		{
			get;
		}

		string SerialNumber
		{
			get;
		}

		ICRLItems CRLItemList
		{
			get;
		}

		void Import(string base64Data);
		void Load(string url, [Optional] object timeOut);
		bool IsValid(object obj);
	}
}
