/*
 * Lets COM clients set an RFC 3161 timestamp authority's URL and digest algorithm, and lets the
 * signing code request a token through the internal interface. GetTimestamp hands both settings
 * and the signature hash to Rfc3161TimestampProvider.GetTimestampFromHash and returns the encoded
 * token.
 */
using System.Runtime.InteropServices;
using ZalroRio.XmlSignature;

namespace ZalroRio
{
    [ComVisible(true)]
    [Guid("81B5A603-7855-408F-A854-57FC1D1B6163")]
    [ComDefaultInterface(typeof(IXadesTimestampProviderRfc3161))]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SystematicCOM.XadesTimestampProviderRfc3161")]
    public class XadesTimestampProviderRfc3161 : IXadesTimestampProviderRfc3161, XmlSignature.IXadesTimestampProviderInternal
    {
        #region Implementation of IXadesTimestampProvider

        public string ProviderUrl { get; set; }

        public string DigestAlgorithmUri { get; set; }

        #endregion

        #region Implementation of XmlSignature.IXadesTimestampProviderInternal

        public byte[] GetTimestamp(byte[] signatureHash)
        {
            return XmlSignature.XadesTimestampProvider.Rfc3161TimestampProvider.GetTimestampFromHash(ProviderUrl, signatureHash, DigestAlgorithmUri);
        }
        #endregion
    }
}
