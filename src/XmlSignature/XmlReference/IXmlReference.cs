using System.Collections.Generic;
using System.Xml;

namespace ZalroRio.XmlSignature.XmlReference
{
    /// <summary>
    /// One reference request of XMLSignature: the elements it signs and the placeholder its
    /// signature goes to.
    /// </summary>
    public interface IXmlReference
    {
        string PlaceholderXpath { get; }

        List<XmlReferenceTarget> GetElements(XmlDocument document, XmlNamespaceManager nsm);
    }
}
