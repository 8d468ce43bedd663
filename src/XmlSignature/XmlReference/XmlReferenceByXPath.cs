/*
 * Finds the elements that an XML signature reference should cover and gives each a URI.
 * GetElements evaluates the XPath, and for each element it either reuses the element's Id
 * attribute or creates a new one from IdGenerationFormat. A created attribute is not attached to
 * the element; it is handed back in the XmlReferenceTarget. An element that has neither gets an
 * empty URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ZalroRio.XmlSignature.XmlReference
{
    public class XmlReferenceByXPath : IXmlReference
    {
        public XmlReferenceByXPath(string xPath, bool tryToCatchId, string idGenerationFormat, string idNamespacePrefix, string placeholderXpath)
        {
            XPath = xPath ?? string.Empty;
            TryToCatchId = tryToCatchId;
            IdGenerationFormat = idGenerationFormat ?? string.Empty;
            IdNamespacePrefix = idNamespacePrefix ?? string.Empty;
            PlaceholderXpath = placeholderXpath ?? string.Empty;

            if (string.IsNullOrEmpty(XPath))
            {
                XPath = "/*";
            }
        }

        public string XPath { get; private set; }

        public bool TryToCatchId { get; private set; }

        public string IdGenerationFormat { get; private set; }

        public string IdNamespacePrefix { get; private set; }

        public string PlaceholderXpath { get; private set; }

        public List<XmlReferenceTarget> GetElements(XmlDocument document, XmlNamespaceManager nsm)
        {
            var targets = new List<XmlReferenceTarget>();

            // LookupNamespace returns null for an unknown prefix, so a prefix not declared in nsm
            // stops here before any node is touched.
            if (!string.IsNullOrEmpty(IdNamespacePrefix) && string.IsNullOrEmpty(nsm.LookupNamespace(IdNamespacePrefix)))
            {
                throw new ZalroRioException(string.Format("IdNamespacePrefix does not belong to the document: {0}", IdNamespacePrefix));
            }

            XmlNodeList nodes = document.SelectNodes(XPath, nsm);
            if (nodes != null)
            {
                // An XPath that matches nothing is an error rather than an empty result. The loop
                // casts each selected node to XmlElement, so the XPath must select elements only.
                if (nodes.Count < 1)
                {
                    throw new ZalroRioException(string.Format("Could not find Xml Element using xpath: {0}", XPath));
                }

                foreach (XmlElement element in nodes)
                {
                    XmlAttribute idAttribute = null;
                    XmlAttribute generatedAttribute = null;

                    if (TryToCatchId)
                    {
                        idAttribute = LookForIdAttribute(element);
                    }

                    if (idAttribute == null && !string.IsNullOrEmpty(IdGenerationFormat))
                    {
                        generatedAttribute = GenerateIdAttribute(document, nsm);
                        idAttribute = generatedAttribute;
                    }

                    // For example, an Id value of a1 gives the URI #a1, and no Id gives an empty
                    // string.
                    string uri = idAttribute == null ? string.Empty : "#" + idAttribute.Value;
                    targets.Add(new XmlReferenceTarget(element, uri, generatedAttribute));
                }
            }

            return targets;
        }

        private XmlAttribute GenerateIdAttribute(XmlDocument document, XmlNamespaceManager nsm)
        {
            // %GUID% is replaced by a new hyphenated GUID in D form; for example, sig-%GUID%
            // becomes sig- followed by hex groups of 8-4-4-4-12 digits. A format without the token
            // gives the same id every time.
            string id = IdGenerationFormat.Replace("%GUID%", Guid.NewGuid().ToString("D"));

            XmlAttribute attribute;
            if (!string.IsNullOrEmpty(IdNamespacePrefix))
            {
                // With a prefix, the attribute is created in the namespace that the prefix maps to
                // in nsm.
                attribute = document.CreateAttribute(IdNamespacePrefix, "Id", nsm.LookupNamespace(IdNamespacePrefix));
            }
            else
            {
                attribute = document.CreateAttribute("Id");
            }

            attribute.Value = id;
            return attribute;
        }

        private XmlAttribute LookForIdAttribute(XmlElement element)
        {
            try
            {
                // Matching uses the local name Id and, when IdNamespacePrefix is set, the prefix
                // text rather than the namespace URI. With no prefix, an element carrying both Id
                // and wsu:Id matches twice, and SingleOrDefault throws.
                return element.Attributes
                    .OfType<XmlAttribute>()
                    .SingleOrDefault(att => att.LocalName == "Id" &&
                                            (string.IsNullOrEmpty(IdNamespacePrefix) || att.Prefix == IdNamespacePrefix));
            }
            catch (InvalidOperationException)
            {
                throw new ZalroRioException("Target element has more then one Id attributes, try to specify namespace");
            }
        }
    }
}
