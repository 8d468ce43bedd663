/*
 * Extension methods for XPath queries over an XmlDocument. BuildNamespaceManager gathers every
 * prefix declared anywhere in the document into one manager, which GetSingleElementByXPath can
 * then use to resolve prefixed expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ZalroRio.Helpers
{
    public static class XmlHelper
    {
        /// <summary>
        /// Find element by XPath.
        /// </summary>
        
        public static XmlElement GetSingleElementByXPath(this XmlDocument document, string xpath, XmlNamespaceManager nsm)
        {
            XmlElement result = null;

            try
            {
                var nodeList = document.SelectNodes(xpath, nsm);
                if (nodeList != null)
                {
                    // Non-element nodes are ignored; SingleOrDefault gives null when no element
                    // matches and throws InvalidOperationException for two or more, which is
                    // rethrown below.
                    result = nodeList.OfType<XmlElement>().SingleOrDefault();
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new ZalroRioException(
                    String.Format("There are two elements with same id: {0}", xpath), ex);
            }

            return result;
        }

        /// <summary>
        /// Build all xml namespaces from document
        /// </summary>
        public static XmlNamespaceManager BuildNamespaceManager(this XmlDocument document)
        {
            // declare xml namespaces in XPath

            var allNamespaces = new Dictionary<string, string>();
            var docNav = document.CreateNavigator();
            while (docNav.MoveToFollowing(System.Xml.XPath.XPathNodeType.Element))
            {
                var namespaces = docNav.GetNamespacesInScope(XmlNamespaceScope.Local);
                foreach (var item in namespaces)
                {
                    // A later declaration of the same prefix overwrites an earlier one, so a
                    // prefix bound to different URIs in different elements resolves to the last
                    // binding in document order.
                    allNamespaces[item.Key] = item.Value;
                }
            }

            var nsmgr = new XmlNamespaceManager(document.NameTable);
            foreach (var item in allNamespaces)
            {
                nsmgr.AddNamespace(item.Key, item.Value);
            }

            return nsmgr;
        }
    }
}
