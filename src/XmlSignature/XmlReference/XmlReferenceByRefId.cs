/*
 * Picks the single element whose Id attribute equals a given value, optionally an Id in the
 * namespace of a prefix that the namespace manager knows. It returns that element as one reference
 * target whose URI is "#" plus the value. Null constructor arguments become empty strings.
 */
using System.Collections.Generic;
using System.Xml;
using ZalroRio.Helpers;

namespace ZalroRio.XmlSignature.XmlReference
{
    /// <summary>
    /// Chooses the one element whose Id attribute, in the namespace of IdNamespacePrefix when one
    /// is given, equals IdValue.
    /// </summary>
    public class XmlReferenceByRefId : IXmlReference
    {
        public XmlReferenceByRefId(string idValue, string idNamespacePrefix, string placeholderXpath)
        {
            IdValue = idValue ?? string.Empty;
            IdNamespacePrefix = idNamespacePrefix ?? string.Empty;
            PlaceholderXpath = placeholderXpath ?? string.Empty;
        }

        public string IdValue { get; private set; }

        public string IdNamespacePrefix { get; private set; }

        public string PlaceholderXpath { get; private set; }

        public List<XmlReferenceTarget> GetElements(XmlDocument document, XmlNamespaceManager nsm)
        {
            // An unresolvable prefix is rejected before the XPath is built, since the query would
            // otherwise throw on the unknown prefix.
            if (!string.IsNullOrEmpty(IdNamespacePrefix) && string.IsNullOrEmpty(nsm.LookupNamespace(IdNamespacePrefix)))
            {
                throw new ZalroRioException(string.Format("IdNamespacePrefix does not belong to the document: {0}", IdNamespacePrefix));
            }

            var attribute = string.IsNullOrEmpty(IdNamespacePrefix) ? "@Id" : "@" + IdNamespacePrefix + ":Id";
            var xPath = string.Format("//*[{0}='{1}']", attribute, IdValue);
            var element = document.GetSingleElementByXPath(xPath, nsm);
            if (element == null)
            {
                throw new ZalroRioException(string.Format("Could not find Xml Element using xpath: {0}", xPath));
            }

            // The URI, "#item-1" in the example above, has the form that
            // SystematicSignedXml.GetIdElement looks up in ElementsToSign.
            return new List<XmlReferenceTarget> { new XmlReferenceTarget(element, "#" + IdValue, null) };
        }
    }
}
