namespace ZalroRio.XmlSignature
{
    /// <summary>
    /// The side of a timestamp provider that XMLSignature calls: the digest it asks for and the
    /// token for a digest of the signature value.
    /// </summary>
    public interface IXadesTimestampProviderInternal
    {
        string DigestAlgorithmUri { get; }

        byte[] GetTimestamp(byte[] signatureHash);
    }
}
