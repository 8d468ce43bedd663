/*
 * Holds an XML element together with a reference id and an XmlAttribute, all set once in the
 * constructor and read-only afterwards.
 */
using System.Xml;

namespace ZalroRio.XmlSignature.XmlReference
{
    public class XmlReferenceTarget
    {
        public XmlReferenceTarget(
            XmlElement element, 
            string referenceId,
            XmlAttribute generatedAttribute)
        {
            Element = element;
            ReferenceId = referenceId;
            GeneratedAttribute = generatedAttribute;
        }

        public XmlElement Element { get; private set; }

        public string ReferenceId { get; private set; }

        public XmlAttribute GeneratedAttribute { get; private set; }
    }
}
