/*
 * Builds enveloped XML-DSig signatures over a DOM document exposed through COM, optionally with
 * XAdES qualifying properties and a timestamp, and verifies the signatures in a signed document.
 * Callers set Content, register references with the AddReference methods, then call Sign or
 * SignWitPrivateKey. References are grouped by placeholder XPath, and each group becomes one
 * Signature element in a clone of Content. The signed clone is published through SignedContent and
 * the last signature's text through Signature; setting Content clears both. Verify works on a
 * clone of SignedContent and requires each Signature element to check against every certificate it
 * can resolve from its KeyInfo.
 */
namespace ZalroRio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Xml;
    using Helpers;
    using ZalroRio.CryptoPro;
    using ZalroRio.XmlSignature;
    using ZalroRio.XmlSignature.XmlReference;

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ProgId("SystematicCOM.XMLSignature")]
    [ComDefaultInterface(typeof(IXMLSignature))]
    [Guid("264D00F6-F4E4-409D-A473-DB7AAE9EAB93")]
    public class XMLSignature : IXMLSignature
    {
        /// <summary>
        /// Prefixes given to XML-DSig and XAdES elements when the signature, qualifying properties
        /// and timestamp are serialized.
        /// </summary>
        private const string XmlDsigPrefix = "ds";
        private const string XadesPrefix = "xds";
        /// <summary>
        /// Accumulates across calls and is only ever added to, so every Sign call uses all
        /// references added so far on this instance.
        /// </summary>
        private readonly List<IXmlReference> _references = new List<IXmlReference>();
        private IDOMDocument _content;

        public XMLSignature()
        {
            CryptoConfigHelper.AddGostAlg();
        }

        public string Signature { get; private set; }

        public IDOMDocument Content
        {
            get
            {
                return _content;
            }
            set
            {
                // Replacing the input invalidates the previous result, so Signature and
                // SignedContent are cleared and never describe a different document.
                _content = value;
                Signature = string.Empty;
                SignedContent = null;
            }
        }

        public IDOMDocument SignedContent { get; set; }

        public bool AddXades { get; set; }

        public IXadesTimestampProvider XadesTimestampProvider { get; set; }

        public bool ReverseSignatureValue { get; set; }

        public void AddReferenceByRefId(string idValue, string idNamespacePrefix, string placeholderXpath)
        {
            _references.Add(new XmlReferenceByRefId(idValue, idNamespacePrefix, placeholderXpath));
        }

        public void AddReferenceByXPath(string xPath, bool tryToCatchId, string idGenerationFormat, string idNamespacePrefix, string placeholderXpath)
        {
            _references.Add(
                new XmlReferenceByXPath(
                    xPath, tryToCatchId, idGenerationFormat, idNamespacePrefix, placeholderXpath));
        }

        /// <summary>
        /// Maps a CryptoAPI provider type name to its numeric type and opens the named key
        /// container of that provider as an RSA or DSA key. The comparison is exact and
        /// case-sensitive, and any other name throws ZalroRioException.
        /// </summary>
        public IAsymmetricAlgorithmIdentifier CreateKeyFromCSP(string cspType, string cspName, string keyContainerName)
        {
            int providerType;
            if (cspType == "PROV_RSA_FULL")
            {
                providerType = 1;
            }
            else if (cspType == "PROV_DSS_DH")
            {
                providerType = 13;
            }
            else
            {
                throw new ZalroRioException("Unsupported cspType");
            }

            var cspParameters = new CspParameters(providerType, cspName, keyContainerName);
            AsymmetricAlgorithmIdentifier result;
            if (providerType == 1)
            {
                result = new AsymmetricAlgorithmIdentifier(new RSACryptoServiceProvider(cspParameters));
            }
            else
            {
                result = new AsymmetricAlgorithmIdentifier(new DSACryptoServiceProvider(cspParameters));
            }

            return result;
        }

        /// <summary>
        /// Signs with the certificate's own private key and embeds the certificate in KeyInfo. A
        /// failure that is not already a ZalroRioException is rewrapped with its message and stack
        /// trace, whereas SignWitPrivateKey lets exceptions propagate as thrown.
        /// </summary>
        public string[] Sign(ICertificate certificate)
        {
            try
            {
                return SignInternal(certificate, certificate.PrivateKey);
            }
            catch (ZalroRioException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new ZalroRioException(ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Signs without a certificate, so no KeyInfo is added and the XAdES signing-certificate
        /// step receives null.
        /// </summary>
        public string[] SignWitPrivateKey(IAsymmetricAlgorithmIdentifier privateKey)
        {
            return SignInternal(null, privateKey);
        }

        public bool Verify()
        {
            // Works on a clone, so loading signatures for checking does not modify SignedContent
            // itself.
            var xmlDocument = (XmlDocument)Helper.ExtractDotNetXmlDocument(SignedContent).Clone();
            var signedXml = new SystematicSignedXml(xmlDocument);

            // Every ds:Signature anywhere in the document is checked, including nested ones; a
            // document with no Signature element counts as failed verification.
            var signatureElements = xmlDocument.GetElementsByTagName("Signature", XmlDsigConstants.XmldsigNamespace).OfType<XmlElement>().ToList();
            if (signatureElements.Count < 1)
            {
                return false;
            }

            // One SignedXml instance is reused and reloaded for each element; All stops at the
            // first signature that fails.
            return signatureElements.All(signatureElement => VerifySignatureElement(signedXml, signatureElement));
        }

        private string[] SignInternal(ICertificate certificate, IAsymmetricAlgorithmIdentifier privateKey)
        {
            // Without references there would be nothing to sign, so this is rejected before the
            // document is cloned.
            if (!_references.Any())
            {
                throw new ZalroRioException(
                    "Could not sign the document. At least one reference should have been added.");
            }

            // Signing happens on a clone so Content stays unsigned; all signatures of one call are
            // added to this same clone.
            var xmlDocument = (XmlDocument)Helper.ExtractDotNetXmlDocument(Content).Clone();
            var nsm = XmlHelper.BuildNamespaceManager(xmlDocument);
            
            // Produces one signature per distinct placeholder XPath, in first-seen order:
            // placeholders "A", "A", "B" give two signatures, the first covering both "A"
            // references. Because they share one document, later signatures are built over a
            // document that already holds the earlier ones. ToArray forces them all to run now.
            return _references.Select(r => r.PlaceholderXpath).Distinct().Select(
                    placeHolderXPath => AddSignatureToXmlDocument(certificate, xmlDocument, nsm, privateKey, placeHolderXPath)).ToArray();
        }

        private string AddSignatureToXmlDocument(ICertificate certificate, XmlDocument xmlDocument, XmlNamespaceManager nsm, IAsymmetricAlgorithmIdentifier privateKey, string signaturePlaceholderXPath)
        {
            // Selects this group's references; a null placeholder and an empty one are treated as
            // the same, meaning no placeholder.
            var references = _references.Where(r =>
            r.PlaceholderXpath == signaturePlaceholderXPath || (string.IsNullOrEmpty(r.PlaceholderXpath) && string.IsNullOrEmpty(signaturePlaceholderXPath)));

            XmlElement placeholderParent;
            XmlNode placeholderPreviousSibling;
            // The placeholder is removed before references are resolved and digested. Its parent
            // and preceding sibling are kept so the finished signature can go in its place.
            RemovePlaceHolder(xmlDocument, nsm, signaturePlaceholderXPath, out placeholderParent, out placeholderPreviousSibling);

            var signatureBuilder = new SystematicSignedXml(xmlDocument);
            signatureBuilder.SigningKey = Helper.ExtractDotNetPrivateKeyAlg(privateKey);

            // Defaults are a SHA-1 digest with DSA or RSA-SHA1 by key type. The GOST checks follow
            // in order, and the last matching one wins.
            var digestMethod = SignedXml.XmlDsigSHA1Url;
            var signatureMethod = signatureBuilder.SigningKey is DSA ? SignedXml.XmlDsigDSAUrl : SignedXml.XmlDsigRSASHA1Url;
            // The same two transform instances are attached to every content reference and to the
            // XAdES SignedProperties reference. The enveloped transform drops the signature from
            // the digested content, then exclusive C14N canonicalizes it.
            var transforms = new Transform[] { new XmlDsigEnvelopedSignatureTransform(), new XmlDsigExcC14NTransform() };
            if (AsymmetricAlgorithmHelper.IsKnownGost3410(signatureBuilder.SigningKey))
            {
                digestMethod = XmlDsigConstants.XmlDsigDigestGost3411Url;
                signatureMethod = XmlDsigConstants.XmlDsigSigGost3410Url;
            }

            if (AsymmetricAlgorithmHelper.IsKnownGost3410_2012_256(signatureBuilder.SigningKey))
            {
                digestMethod = XmlDsigConstants.XmlDsigDigestGost3411_2012_256Urn;
                signatureMethod = XmlDsigConstants.XmlDsigSigGost3410_2012_256Urn;
            }

            if (AsymmetricAlgorithmHelper.IsKnownGost3410_2012_512(signatureBuilder.SigningKey))
            {
                digestMethod = XmlDsigConstants.XmlDsigDigestGost3411_2012_512Urn;
                signatureMethod = XmlDsigConstants.XmlDsigSigGost3410_2012_512Urn;
            }

            signatureBuilder.SignedInfo.SignatureMethod = signatureMethod;
            signatureBuilder.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

            // References are added before KeyInfo and XAdES data, so the SignedProperties
            // reference follows the content references in SignedInfo.
            AddReferencesToSignature(references, xmlDocument, nsm, signatureBuilder, digestMethod, transforms);

            // Only a certificate-based signature carries X509Data in KeyInfo.
            if (certificate != null)
            {
                var dotNetCertificate = Helper.ExtractDotNetCertificate(certificate);

                var keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(dotNetCertificate));
                signatureBuilder.KeyInfo = keyInfo;
            }

            TryToAddXadesData(
                signatureBuilder,
                certificate == null ? null : Helper.ExtractDotNetCertificate(certificate),
                digestMethod,
                transforms);

            // Stays null unless the registration is swapped, which tells the finally block whether
            // to restore it.
            Type prevTransform = null;

            try
            {
                if (ReverseSignatureValue)
                {
                    // CryptoConfig mappings are process-wide, so the exclusive C14N URL is
                    // remapped to XmlDsigExcC14NWithDirectDigestTransform only around
                    // ComputeSignature. The previously registered type is restored in finally,
                    // even when signing throws.
                    prevTransform = CryptoConfigHelper.GetTypeByKey(SignedXml.XmlDsigExcC14NTransformUrl);
                    CryptoConfig.AddAlgorithm(typeof(XmlDsigExcC14NWithDirectDigestTransform), SignedXml.XmlDsigExcC14NTransformUrl);
                }

                signatureBuilder.ComputeSignature(XmlDsigPrefix, ReverseSignatureValue);
            }
            finally
            {
                if (prevTransform != null)
                {
                    CryptoConfig.AddAlgorithm(prevTransform, SignedXml.XmlDsigExcC14NTransformUrl);
                }
            }

            // GetXml builds the element in a separate document, so it is imported before
            // insertion; Signature is read from the original element.
            var signatureElement = signatureBuilder.GetXml(XmlDsigPrefix);

            var signatureElementWithImportedNode = (XmlElement)xmlDocument.ImportNode(signatureElement, true);

            // The timestamp is added after the signature value exists and before the element
            // enters the document.
            TryToAddXadesTimestamp(signatureElementWithImportedNode);
            InsertSignatureElementToXmlDocument(xmlDocument, placeholderParent, signatureElementWithImportedNode, placeholderPreviousSibling);

            // Overwritten for each signature of a call; since every one wraps the same clone, the
            // final value holds all of them. Signature and the return value are the InnerText of
            // this one Signature element.
            SignedContent = new DOMDocument(xmlDocument);
            Signature = signatureElement.InnerText;

            return Signature;
        }

        private static void AddReferencesToSignature(IEnumerable<IXmlReference> references, XmlDocument xmlDocument, XmlNamespaceManager nsm, SystematicSignedXml signatureBuilder, string digestMethod, Transform[] transforms)
        {
            var usedReferences = new HashSet<XmlElement>();
            // Targets of all references in the group are resolved against the signing document. An
            // element reached by two references, even from different XPaths, throws
            // ZalroRioException.
            foreach (var xmlReferenceTarget in references.SelectMany(r => r.GetElements(xmlDocument, nsm)))
            {
                if (usedReferences.Contains(xmlReferenceTarget.Element))
                {
                    throw new ZalroRioException("One element cannot be included into a signature twice.");
                }

                usedReferences.Add(xmlReferenceTarget.Element);
                // A generated ID attribute is attached before the reference is built, so the
                // element can be addressed by that ID and the attribute is included in what gets
                // digested.
                if (xmlReferenceTarget.GeneratedAttribute != null)
                {
                    xmlReferenceTarget.Element.Attributes.Append(xmlReferenceTarget.GeneratedAttribute);
                }

                Reference xmlReference;
                if (string.IsNullOrEmpty(xmlReferenceTarget.ReferenceId))
                {
                    // Reference has no public constructor taking an XmlElement, so the first
                    // non-public instance constructor is invoked by reflection with the target
                    // element. This relies on that constructor accepting a single element
                    // argument.
                    xmlReference = (Reference)typeof(Reference).GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0].Invoke(new object[] { xmlReferenceTarget.Element });
                }
                else
                {
                    xmlReference = new Reference(xmlReferenceTarget.ReferenceId);
                }

                // Uri is then set to the ReferenceId, which is null or empty in the
                // element-reference case.
                xmlReference.Uri = xmlReferenceTarget.ReferenceId;
                if (!string.IsNullOrEmpty(digestMethod))
                {
                    xmlReference.DigestMethod = digestMethod;
                }

                foreach (var transform in transforms)
                {
                    xmlReference.AddTransform(transform);
                }

                signatureBuilder.AddReference(xmlReference);
                // Records the URI and target element pair on SystematicSignedXml's ElementsToSign.
                signatureBuilder.ElementsToSign.Add(xmlReference.Uri, xmlReferenceTarget.Element);
            }
        }

        private static void RemovePlaceHolder(XmlDocument xmlDocument, XmlNamespaceManager nsm, string signaturePlaceholderXPath, out XmlElement placeholderParent, out XmlNode placeholderPreviousSibling)
        {
            placeholderParent = null;
            placeholderPreviousSibling = null;
            // Nothing is removed when the document is empty or no placeholder XPath is given; both
            // outputs stay null, so the signature is appended to the root.
            if (xmlDocument.ChildNodes.Count > 0 && !string.IsNullOrEmpty(signaturePlaceholderXPath))
            {
                var placeholderElement =
                    XmlHelper.GetSingleElementByXPath(xmlDocument, signaturePlaceholderXPath, nsm);
                if (placeholderElement != null)
                {
                    // PreviousSibling is null when the placeholder is its parent's first child,
                    // and insertion then prepends.
                    placeholderPreviousSibling = placeholderElement.PreviousSibling;
                    placeholderParent = (XmlElement)placeholderElement.ParentNode;
                    placeholderParent.RemoveChild(placeholderElement);
                }
                else
                {
                    // A placeholder XPath that matches no element is an error, not a fallback to
                    // appending.
                    throw new ZalroRioException(
                        "Could not find an element by SignaturePlaceholderXPath");
                }
            }
        }

        private void TryToAddXadesData(
            SystematicSignedXml signedXml, 
            System.Security.Cryptography.X509Certificates.X509Certificate2 dotNetCertificate,
            string digestMethod,
            params Transform[] transforms)
        {
            // With only a timestamp provider set, QualifyingProperties is built without signature
            // ID, signing time or certificate data.
            if (AddXades || XadesTimestampProvider != null)
            {
                var qualifyingPropertiesBuilder =
                    XadesQualifyingPropertiesBuilder.Create(digestMethod);

                if (AddXades)
                {
                    // Random IDs, "ts-" or "sign-" plus 32 hex digits from Guid format N, keep
                    // SignedProperties and an unset Signature Id unique in the document.
                    var signedPropertiesElementId = "ts-" + Guid.NewGuid().ToString("N");
                    // This reference targets an element that does not exist yet. It is resolved
                    // when ComputeSignature runs, after the Object holding it is added below.
                    var signedPropertiesReference = new Reference("#" + signedPropertiesElementId);
                    signedXml.AddReference(signedPropertiesReference);
                    signedPropertiesReference.DigestMethod = digestMethod;
                    foreach (var transform in transforms)
                    {
                        signedPropertiesReference.AddTransform(transform);
                    }

                    signedPropertiesReference.Type = XadesConstants.XadesSignedPropertiesRef;
                    if (string.IsNullOrEmpty(signedXml.Signature.Id))
                    {
                        signedXml.Signature.Id = "sign-" + Guid.NewGuid().ToString("N");
                    }

                    // Signing time is the current UTC time; the certificate is null when signing
                    // with a bare key.
                    qualifyingPropertiesBuilder.AddSignatureId(signedXml.Signature.Id)
                        .AddSignedPropertiesId(signedPropertiesElementId)
                        .AddSigningTime(DateTime.UtcNow)
                        .AddSigningCertificate(dotNetCertificate);
                }

                var qualifyingPropertiesElement = qualifyingPropertiesBuilder.Build(XmlDsigPrefix, XadesPrefix);
                var dataObject = new DataObject();
                // The ds:Object wrapper is built in a throwaway document so that
                // DataObject.LoadXml gets an element carrying the ds prefix and namespace.
                var newDoc = new XmlDocument();
                var obj = (XmlElement)newDoc.AppendChild(newDoc.CreateElement(XmlDsigPrefix, "Object", XmlDsigConstants.XmldsigNamespace));
                obj.AppendChild(newDoc.ImportNode(qualifyingPropertiesElement, true));
                dataObject.LoadXml(obj);
                signedXml.Signature.ObjectList.Add(dataObject);
            }
        }

        private void TryToAddXadesTimestamp(XmlElement signatureElement)
        {
            if (XadesTimestampProvider != null)
            {
                // The provider must also implement IXadesTimestampProviderInternal; otherwise this
                // cast throws InvalidCastException.
                var xadesTimestampProvider = (IXadesTimestampProviderInternal)XadesTimestampProvider;
                XadesTimestampAppender.Append(
                    signatureElement, 
                    xadesTimestampProvider.DigestAlgorithmUri, 
                    xadesTimestampProvider.GetTimestamp,
                    XmlDsigPrefix,
                    XadesPrefix);
            }
        }

        private static void InsertSignatureElementToXmlDocument(XmlDocument xmlDocument, XmlElement placeholderParent, XmlElement signatureElement, XmlNode placeholderPreviousSibling)
        {
            // Without a placeholder the signature goes last in the root element; when there is no
            // root element, it is not inserted at all.
            if (placeholderParent == null)
            {
                if (xmlDocument.DocumentElement != null)
                {
                    xmlDocument.DocumentElement.AppendChild(signatureElement);
                }
            }
            else
            {
                if (placeholderPreviousSibling != null)
                {
                    placeholderParent.InsertAfter(signatureElement, placeholderPreviousSibling);
                }
                else
                {
                    placeholderParent.PrependChild(signatureElement);
                }
            }
        }

        private static bool VerifySignatureElement(SystematicSignedXml signedXml, XmlElement signatureElement)
        {
            signedXml.LoadXml(signatureElement);
            // Adds the Signature element's own prefix and namespace to the namespaces propagated
            // when SignedInfo is canonicalized.
            signedXml.SignedInfo.CanonicalizationMethodObject.PropagatedNamespaces.Add(
                signatureElement.Prefix,
                signatureElement.NamespaceURI);

            var keysInfo = new List<X509Certificate2>();
            // Keys come directly from X509Data clauses, or from any other clause containing a
            // Reference URI that points to a certificate element in the document.
            foreach (KeyInfoClause clause in signedXml.KeyInfo)
            {
                var x509 = clause as KeyInfoX509Data;
                if (x509 != null)
                {
                    foreach (X509Certificate2 certificate in x509.Certificates)
                    {
                        // Each certificate passes through TryToWrapGostCertificatePublicKey before
                        // its public key is used for checking.
                        CertificateWrapper.TryToWrapGostCertificatePublicKey(certificate);
                        keysInfo.Add(certificate);
                    }

                    continue;
                }

                var referenceKeyUri = LookupForReferenceElementAndGetUri(clause.GetXml());
                if (!string.IsNullOrEmpty(referenceKeyUri) && referenceKeyUri.IndexOf('\'') < 0)
                {
                    var nsm = XmlHelper.BuildNamespaceManager(signatureElement.OwnerDocument);
                    var xPath = string.Format(
                        "//*[@wsu:Id='{0}']", referenceKeyUri.TrimStart('#'));
                    var keyElement = XmlHelper.GetSingleElementByXPath(signatureElement.OwnerDocument, xPath, nsm);
                    if (keyElement != null)
                    {
                        var certificateBytes = Convert.FromBase64String(keyElement.InnerText);
                        var certificate = new X509Certificate2(certificateBytes);
                        CertificateWrapper.TryToWrapGostCertificatePublicKey(certificate);
                        keysInfo.Add(certificate);
                    }
                }
            }

            // With no certificates found, the signature cannot be checked and is reported as
            // invalid.
            if (keysInfo.Count < 1)
            {
                return false;
            }

            // Every collected certificate must validate the signature, not just one of them.
            return keysInfo.All(certificate => signedXml.CheckSignature(certificate.PublicKey.GetKey()));
        }

        /// <summary>
        /// Depth-first search that returns the URI of the first element whose local name is
        /// Reference, in any namespace, and that has a URI attribute; returns null when none
        /// exists.
        /// </summary>
        private static string LookupForReferenceElementAndGetUri(XmlElement element)
        {
            if (element.LocalName == "Reference" && element.Attributes["URI"] != null)
            {
                return element.Attributes["URI"].Value;
            }

            foreach (var node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child != null)
                {
                    var uri = LookupForReferenceElementAndGetUri(child);
                    if (uri != null)
                    {
                        return uri;
                    }
                }
            }

            return null;
        }
    }
}
