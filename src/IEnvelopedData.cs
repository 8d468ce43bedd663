/*
 * Declares a dual COM interface for enveloped data, with read-write Content, Recipients and
 * Algorithm. Encrypt returns a string, and Decrypt takes an enveloped message string. Recipients
 * is typed as the Certificates class rather than an interface.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("618B55ED-B7B3-4FF2-BAE5-129005CBB80C")]
	[ComVisible(true)]
	public interface IEnvelopedData
	{
		string Encrypt();
		void Decrypt(string envelopedMessage);

		string Content
		{
			get;
			set;
		}

		Certificates Recipients
		{
			get;
			set;
		}

		ISymmetricAlgorithmIdentifier Algorithm
		{
			get;
			set;
		}

		
	}
}
