/*
 * Checks DOMDocument's Load on XML given as a string. XPath prefixes set in SelectionNamespaces
 * must resolve even when they differ from the document's own prefixes. Text that is not XML must
 * make Load return false rather than throw, and ValidateOnParse must still accept plain XML.
 */
using Xunit;

namespace ZalroRio.Tests
{
    public class DOMDocumentTests
    {
        [Fact]
        public void LoadSelectsNodeWithSelectionNamespaces()
        {
            var document = new DOMDocument();
            Assert.True(document.Load("<a:root xmlns:a='urn:a'><a:item>1</a:item></a:root>"));
            // Binds prefix x to urn:a for XPath only, so /x:root/x:item matches the a:root and
            // a:item elements.
            document.SelectionNamespaces = "x='urn:a'";

            // The selected node's Xml includes the namespace declaration inherited from its
            // parent, written with double quotes.
            Assert.Equal("<a:item xmlns:a=\"urn:a\">1</a:item>", document.SelectSingleNode("/x:root/x:item").Xml);
        }

        [Fact]
        public void LoadOfTextThatIsNotXmlReturnsFalse()
        {
            Assert.False(new DOMDocument().Load("not xml"));
        }

        [Fact]
        public void LoadWithValidateOnParseReadsXml()
        {
            var document = new DOMDocument { ValidateOnParse = true };
            Assert.True(document.Load("<root/>"));
            // The empty element is expected back as <root /> with a space before the slash.
            Assert.Equal("<root />", document.Xml);
        }
    }
}
