/*
 * Declares the dual COM interface for XML signatures. It holds the content and signed content
 * documents, a XAdES switch with a timestamp provider, and a flag to reverse the signature value.
 * Its methods add references by id or XPath, sign with a certificate or a separate key, and
 * verify.
 */
using System.Runtime.InteropServices;

namespace ZalroRio
{
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("F31AF2BB-58C6-414F-9100-BE41DBE93BFF")]
	[ComVisible(true)]
    public interface IXMLSignature
    {
        string Signature { get; }
        IDOMDocument Content { get; set; }
        IDOMDocument SignedContent { get; set; }
        bool AddXades { get; set; }
        IXadesTimestampProvider XadesTimestampProvider { get; set; }
        bool ReverseSignatureValue { get; set; }

        // ReSharper disable once InconsistentNaming
        void AddReferenceByRefId(string idValue, string idNamespacePrefix, string placeholderXpath);
        void AddReferenceByXPath(string xPath, bool tryToCatchId, string idGenerationFormat, string idNamespacePrefix,string placeholderXpath);
        
        /// <summary>
        /// The IAsymmetricAlgorithmIdentifier returned here has the type SignWitPrivateKey accepts,
        /// so a signing key can come from a named container instead of a certificate.
        /// </summary>
        IAsymmetricAlgorithmIdentifier CreateKeyFromCSP(string cspType, string cspName, string keyContainerName);
        string[] Sign(ICertificate certificate);
        string[] SignWitPrivateKey(IAsymmetricAlgorithmIdentifier privateKey);
        bool Verify();
    }
}
