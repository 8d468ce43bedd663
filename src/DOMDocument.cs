/*
 * Gives COM clients a small DOM-like wrapper over a System.Xml node. Load parses a string into a
 * new XmlDocument that replaces the wrapped node, and Xml returns that node's markup.
 * SelectSingleNode evaluates XPath using prefixes taken from SelectionNamespaces and returns the
 * match in a new wrapper. The Async, PreserveWhiteSpace and ValidateOnParse flags are read at the
 * moment Load is called and passed on to LoadInternal.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Schema;

namespace ZalroRio
{
    [System.Runtime.InteropServices.Guid("D269796E-39FC-4CE6-A5F7-33FEA02CB1BE")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IDOMDocument))]
    [System.Runtime.InteropServices.ProgId("SystematicCOM.DOMDocument")]
    public class DOMDocument : IDOMDocument
    {
        /// <summary>
        /// Wrapping an existing node, as SelectSingleNode does, keeps the same node object.
        /// Whitespace is preserved by default; Async and ValidateOnParse start false.
        /// </summary>
        public DOMDocument(XmlNode xmlDocument)
        {
            XmlDocument = xmlDocument;

            ResolveExternals = false;
            PreserveWhiteSpace = true;
        }

        public DOMDocument()
            : this(new XmlDocument())
        {
        }

        public XmlNode XmlDocument { get; private set; }

        #region Implementation of IDOMDocument
        public bool Load(string xml)
        {
            bool loaded = true;

            // In async mode the call returns true at once and XmlDocument changes later; text that
            // does not load leaves the document as it was.
            if (Async)
            {
                ThreadPool.QueueUserWorkItem(state =>
                    {
                        try
                        {
                            XmlDocument = LoadInternal(xml, ValidateOnParse, PreserveWhiteSpace, ResolveExternals);
                        }
                        catch (Exception)
                        {
                        }
                    });
            }
            else
            {
                try
                {
                    XmlDocument = LoadInternal(xml, ValidateOnParse, PreserveWhiteSpace, ResolveExternals);
                }
                catch (Exception)
                {
                    loaded = false;
                }
            }


            return loaded;
        }

        public string Xml { get { return XmlDocument.OuterXml; } }

        public bool Async { get; set; }

        public bool PreserveWhiteSpace { get; set; }

        public bool ValidateOnParse { get; set; }

        public bool ResolveExternals { get; set; }


        public string SelectionNamespaces { get; set; }

        public IDOMDocument SelectSingleNode(string query)
        {
            var nameTable = new NameTable();
            var nsmgr = new XmlNamespaceManager(nameTable);

            // SelectionNamespaces is a space-separated list of prefix=uri pairs, with optional
            // quotes around the URI; for example ds='urn:a' maps prefix ds to urn:a. A pair that
            // does not split into exactly two parts at '=' is skipped.
            if (!string.IsNullOrEmpty(SelectionNamespaces))
            {
                var namespaces = SelectionNamespaces.Split(' ');

                foreach (string s in namespaces)
                {
                    var namespacesInfo = s.Split('=');
                    if (namespacesInfo.Length == 2)
                    {
                        nsmgr.AddNamespace(namespacesInfo[0], namespacesInfo[1].Trim(new[] { '\'', '"' }));    
                    }

                }
                
            }

            // A fresh namespace manager is built on every call, so a change to SelectionNamespaces
            // takes effect at the next query. When nothing matches, the returned wrapper holds
            // null.
            var selectedNode = XmlDocument.SelectSingleNode(query, nsmgr);

            return new DOMDocument(selectedNode);
        }
        #endregion

        private static XmlDocument LoadInternal(string xml, bool validate, bool preserveWhitespace, bool resolveExternals)
        {

            var xmlDocument = new XmlDocument();
            xmlDocument.PreserveWhitespace = preserveWhitespace;
            // With no resolver set, loading does not fetch external resources.
            xmlDocument.XmlResolver = null;

            using (var textReader = new StringReader(xml))
            {
                xmlDocument.Load(textReader);
            }

            // Validation is attempted only when the caller asks for it and the document carries at
            // least one schema; otherwise the parsed document is returned unvalidated.
            if (validate && xmlDocument.Schemas.Count > 0)
            {
                // Validation runs against the schemas set on the document; the first error is
                // thrown as the component's exception.
                xmlDocument.Validate((s, e) =>
                {
                    if (e.Exception != null)
                        throw new ZalroRioException(e.Message, e.Exception);
                });
            }

            return xmlDocument;
        }
    }
}
