/*
 * Declares a dual COM certificate collection with indexed access. Find takes an integer find type
 * and a value, Select takes optional title, display string and multiple arguments, and Add and
 * Remove change the contents.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[Guid("91B77FE3-6A3E-40C1-B10B-3B851509DDC7")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface ICertificates
	{
		int Count
		{
			get;
		}

		ICertificate Item(int index);
		ICertificates Find(int findType, object value, [Optional] object validOnly);
		ICertificates Select([Optional] object title, [Optional] object displayString, [Optional] object multiple);
		void Add(ICertificate certificate);
		void Remove(ICertificate certificate);
	}
}
