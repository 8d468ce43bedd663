/*
 * COM dual interface for one certificate extension: its OID, display name, raw data and
 * criticality.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("71151727-7140-477A-8B54-A9642D871AA6")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IExtension
	{
		string Oid { get; }
		string FriendlyName { get; }
		string RawData { get; }
		bool IsCritical { get; }
	}
}
