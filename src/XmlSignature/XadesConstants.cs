namespace ZalroRio.XmlSignature
{
    /// <summary>
    /// Константы для Xades
    /// </summary>
    public class XadesConstants
    {
        /// <summary>
        /// Пространство имён XADES
        /// </summary>
        public const string XadesNamespace = "http://uri.etsi.org/01903/v1.1.1#";

        /// <summary>
        /// Узел SignedProperties
        /// </summary>
        public const string XadesSignedPropertiesRef = XadesNamespace + "SignedProperties";
    }
}
