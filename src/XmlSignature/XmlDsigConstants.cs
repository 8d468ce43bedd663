namespace ZalroRio.XmlSignature
{
    /// <summary>
    /// XmlDsig namespaces and algorithms constants.
    /// </summary>
    public class XmlDsigConstants
    {
        /// <summary>
        /// URL for XML Dsig namespace.
        /// </summary>
        public const string XmldsigNamespace = "http://www.w3.org/2000/09/xmldsig#";
        /// <summary>
        /// Old URL for GOST3411 hash.
        /// </summary>
        public const string XmlDsigDigestGost3411Url = "http://www.w3.org/2001/04/xmldsig-more#gostr3411";
        /// <summary>
        /// GOST3411 hash (URN based).
        /// </summary>
        public const string XmlDsigDigestGost3411Urn = "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr3411";
        /// <summary>
        /// Old URL for GOST3410 signature algorithm.
        /// </summary>
        public const string XmlDsigSigGost3410Url = "http://www.w3.org/2001/04/xmldsig-more#gostr34102001-gostr3411";
        /// <summary>
        /// GOST3410 signature algorithm (URN based). 
        /// </summary>
        public const string XmlDsigSigGost3410Urn = "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102001-gostr3411";

        /// <summary>
        /// GOST R 34.11-2012 256bit hash (URN based)
        /// </summary>
        public const string XmlDsigDigestGost3411_2012_256Urn =
            "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-256";

        /// <summary>
        /// GOST R 34.11-2012 512bit hash (URN based)
        /// </summary>
        public const string XmlDsigDigestGost3411_2012_512Urn =
            "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-512";

        /// <summary>
        /// GOST R 34.10-2012 256 bit signature algorithm (URN based)
        /// </summary>
        public const string XmlDsigSigGost3410_2012_256Urn =
            "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-256";

        /// <summary>
        /// GOST R 34.10-2012 512 bit signature algorithm (URN based)
        /// </summary>
        public const string XmlDsigSigGost3410_2012_512Urn =
            "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-512";
    }
}
