/*
 * Creates namespaced child elements and attributes for the XAdES builder. Each Add method creates
 * the node in the parent's owner document and appends it to the parent; the element methods return
 * the new element for further nesting.
 */
using System.Xml;
using ZalroRio.Helpers;

namespace ZalroRio.XmlSignature
{
    public class XmlElementsBuilder
    {
        private readonly string _xadesNamespacePrefix;
        private readonly string _xmldsigNamespacePrefix;

        public XmlElementsBuilder(string xmldsigNamespacePrefix, string xadesNamespacePrefix)
        {
            _xmldsigNamespacePrefix = xmldsigNamespacePrefix;
            _xadesNamespacePrefix = xadesNamespacePrefix;
        }

        public XmlElement AddXmlDsigElement(XmlElement element, string name)
        {
            XmlElement xmlElement;
            // With a null or empty prefix the element is created in the XMLDSig namespace as its
            // default namespace, unprefixed; otherwise the stored prefix is used.
            if (string.IsNullOrEmpty(_xmldsigNamespacePrefix))
            {
                xmlElement = element.OwnerDocument.CreateElement(name, XmlDsigConstants.XmldsigNamespace);
                element.AppendChild(xmlElement);
            }
            else
            {
                xmlElement = element.OwnerDocument.CreateElement(_xmldsigNamespacePrefix, name, XmlDsigConstants.XmldsigNamespace);
                element.AppendChild(xmlElement);
            }
            
            return xmlElement;
        }

        public XmlElement AddXadesElement(XmlElement element, string name)
        {
            // XAdES elements always use the stored prefix, with no separate branch for an empty
            // one.
            var xmlElement = element.OwnerDocument.CreateElement(_xadesNamespacePrefix, name, XadesConstants.XadesNamespace);
            element.AppendChild(xmlElement);
            return xmlElement;
        }

        public void AddAttribute(XmlElement element, string name, string value)
        {
            // The name is used without a namespace URI, so the attribute appears unprefixed on the
            // element.
            var xmlAttribute = element.OwnerDocument.CreateAttribute(name);
            xmlAttribute.Value = value;
            element.Attributes.Append(xmlAttribute);
        }
    }
}
