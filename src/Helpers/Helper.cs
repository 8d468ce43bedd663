using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using ZalroRio.WinAPI;

namespace ZalroRio.Helpers
{
    /// <summary>
    /// Common steps of the COM classes: optional arguments, Base64 input and the .NET objects
    /// behind the COM wrappers.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Whether the code runs on Mono, whose framework internals have other names.
        /// </summary>
        internal static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// An omitted COM optional argument arrives as Missing or null and gives the default.
        /// </summary>
        public static T GetOptional<T>(object param, Func<object, T> convert, T defaultValue)
        {
            if (param == null || param is Missing)
                return defaultValue;
            return convert(param);
        }

        /// <summary>
        /// Drops the PEM armour and all white space, so PEM and bare Base64 both decode.
        /// </summary>
        public static string PrepareBase64DataString(string data, string beginMarker, string endMarker)
        {
            return RemoveWhiteSpace(data)
                .Replace(RemoveWhiteSpace(beginMarker), string.Empty)
                .Replace(RemoveWhiteSpace(endMarker), string.Empty);
        }

        public static X509Certificate2 ExtractDotNetCertificate(ICertificate certificate)
        {
            return ((Certificate)certificate).ExtractDotNetCertificate(false);
        }

        /// <summary>
        /// A DOMDocument made by SelectSingleNode holds a node; it is given as a document of its
        /// own.
        /// </summary>
        public static XmlDocument ExtractDotNetXmlDocument(IDOMDocument document)
        {
            var node = ((DOMDocument)document).XmlDocument;
            var xmlDocument = node as XmlDocument;
            if (xmlDocument == null)
            {
                xmlDocument = new XmlDocument { PreserveWhitespace = true };
                xmlDocument.AppendChild(xmlDocument.ImportNode(node, true));
            }
            return xmlDocument;
        }

        public static AsymmetricAlgorithm ExtractDotNetPrivateKeyAlg(IAsymmetricAlgorithmIdentifier privateKey)
        {
            return ((AsymmetricAlgorithmIdentifier)privateKey).CryptoProvider;
        }

        public static bool IsCryptoProInstalled()
        {
            return CanOpenProvider(CryptoProviderDefinitions.CryptoProCSP);
        }

        /// <summary>
        /// The first GOST provider type of CryptoProviderDefinitions that this machine can open.
        /// </summary>
        public static int GetDefaultGost3410CspTypeId()
        {
            int[] providerTypes =
            {
                CryptoProviderDefinitions.CryptoProCSP, CryptoProviderDefinitions.InfotecsCSP,
                CryptoProviderDefinitions.InfotecsGOST2012_512CSP, CryptoProviderDefinitions.InfotecsGOST2012_1024CSP
            };
            foreach (var providerType in providerTypes)
            {
                if (CanOpenProvider(providerType))
                    return providerType;
            }
            throw new CryptoProviderException("No GOST crypto provider is installed");
        }

        private static bool CanOpenProvider(int providerType)
        {
            try
            {
                CryptoProvider.Open(providerType).Dispose();
                return true;
            }
            catch (CryptoProviderException)
            {
                return false;
            }
        }

        private static string RemoveWhiteSpace(string value)
        {
            return Regex.Replace(value ?? string.Empty, @"\s", string.Empty);
        }
    }
}
