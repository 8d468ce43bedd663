/*
 * COM dual interface for three optional signed attributes; SignedData.Sign adds only the non-empty
 * ones.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("D2465673-788F-4ADE-9158-107722A42035")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IAuthenticatedAttributes
	{
		string DateOfSign { get; set; }
		string DocumentDescription { get; set; }
		string DocumentName { get; set; }
	}
}
