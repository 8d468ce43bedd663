/*
 * Extends IXadesTimestampProvider with two read-write strings: a provider URL and a digest
 * algorithm URI.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalroRio
{
    [Guid("F1514B3F-5D62-4F40-8A12-B3B59F6D66AF")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[ComVisible(true)]
	public interface IXadesTimestampProviderRfc3161 : IXadesTimestampProvider
	{
		string ProviderUrl
		{
			get;
			set;
		}

		// ReSharper disable once InconsistentNaming
		string DigestAlgorithmUri
		{
			get;
			set;
		}
	}
}
