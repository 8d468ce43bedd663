/*
 * Defines three enums: the outcome of a signed-data verification, how much a verification checks,
 * and signer options about certificate chains.
 */
namespace ZalroRio
{
	/// <summary>
	/// Members take the implicit values 0, 1 and 2 in declaration order, so reordering them changes
	/// the numbers that callers see.
	/// </summary>
	public enum SignedDataVerificationResult
	{
		Ok,
		Faild,
		OkButCertificateIsInvalid
	}

	public enum SignedDataVerifyOptions
	{
		SignatureOnly,
		SignatureAndCertificate,
		SignatureAndValidCertificate
	}

	public enum SignerOptions
	{
		ExcludeRoot,
		WholeChain,
		EndCertOnly
	}
}
