/*
 * Declares the dual COM view of a certificate: its names, serial number, thumbprint, validity
 * dates and algorithm as strings, plus key usage, keys and extensions. Its methods display,
 * validate, export and import the certificate.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("ED29CF10-630A-4E5D-9E0A-225E6B20432B")]
	[ComVisible(true)]
	public interface ICertificate
	{
		string SubjectName
		{
			get;
		}

		string IssuerName
		{
			get;
		}

		string SerialNumber
		{
			get;
		}

		bool HasPrivateKey
		{
			get;
		}

		string Thumbprint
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

		string Algorithm
		{
			get;
		}

		IKeyUsage KeyUsage
		{
			get;
		}

		/// <summary>
		/// The private key is reached only through IAsymmetricAlgorithmIdentifier, which gives its
		/// algorithm name and size and no key material.
		/// </summary>
		IAsymmetricAlgorithmIdentifier PrivateKey
		{
			get;
		}

		IPublicKey PublicKey
		{
			get;
		}

		IExtensions Extensions
		{
			get;
		}

        // ReSharper disable once InconsistentNaming
        void Display();
		bool IsValid();
		string Export();
		void Import(string data);
	}
}
