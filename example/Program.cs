using System;
using System.IO;
using ZalroRio;

namespace Example
{
    /// <summary>
    /// Does what a page script does with CreateObject: imports a certificate with its key (a PFX as
    /// Base64, the file given), signs a small document with an XPath reference and XAdES, verifies it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var certificate = new Certificate();
            certificate.Import(File.ReadAllText(args[0]));

            var document = new DOMDocument();
            document.Load("<order><item Id='item-1'>Paper, 10 boxes</item></order>");

            var signature = new XMLSignature { Content = document, AddXades = true };
            signature.AddReferenceByXPath("/order/item", true, "id-%GUID%", null, null);
            signature.Sign(certificate);

            var verifier = new XMLSignature { SignedContent = signature.SignedContent };
            Console.WriteLine(signature.SignedContent.Xml);
            Console.WriteLine("Signed by {0}; verified: {1}", certificate.SubjectName, verifier.Verify());
        }
    }
}
