/*
 * Declares a dual COM interface exposing an asymmetric key's signature algorithm name and key
 * size, both read-only.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("D0FDF830-F19E-4543-BFD7-D076A68F34EB")]
	[ComVisible(true)]
	public interface IAsymmetricAlgorithmIdentifier
	{
		string SignatureAlgorithm
		{
			get;
		}
		int KeySize
		{
			get;
		}
	}
}
