/*
 * Adds a XAdES SignatureTimeStamp to an XML signature. Append finds or creates the Object,
 * QualifyingProperties, UnsignedProperties and UnsignedSignatureProperties chain, makes sure
 * SignatureValue carries an Id, and references that Id from HashDataInfo. It then canonicalises
 * the SignatureValue element with exclusive C14N, hashes it with the algorithm named by the URI,
 * and stores the caller's timestamp token as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ZalroRio.XmlSignature
{
    /// <summary>
    /// Stateless; all work is in the static Append.
    /// </summary>
    public class XadesTimestampAppender
    {
        /// <summary>
        /// Метод для добавления штампа времени к XML подписи
        /// </summary>
        /// <param name="signatureElement">Элемент подписи, в который добавляется штамп времени</param>
        /// <param name="hashAlgorithmUri">URI алгоритма хеширования</param>
        /// <param name="timestampProvider">Получение штампа времени по хешу значения подписи</param>
        /// <param name="xmldsigPrefix">Префикс для XmlDsig</param>
        /// <param name="xadesPrefix">Префикс для Xades</param>
        public static void Append(XmlElement signatureElement, string hashAlgorithmUri,
            Func<byte[], byte[]> timestampProvider, string xmldsigPrefix, string xadesPrefix)
        {
            // The fixed ds and xades prefixes are used only for the XPath lookups; the prefixes
            // written into new elements come from the arguments.
            var xnm = new XmlNamespaceManager(signatureElement.OwnerDocument.NameTable);
            xnm.AddNamespace("xades", XadesConstants.XadesNamespace);
            xnm.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);

            //Создаем элементы построитель для XmlDSig и XAdES
            var xmlBuilder = new XmlElementsBuilder(xmldsigPrefix, xadesPrefix);

            // Если в дереве не обнаружен элемент QualifyingProperties, то создаем все необходимые элементы
            var qualifyingPropertiesNode = (XmlElement) signatureElement.SelectSingleNode(".//xades:QualifyingProperties", xnm);
            // A missing QualifyingProperties is created under an existing ds:Object when there is
            // one, so no second Object appears.
            if (qualifyingPropertiesNode == null)
            {
                //Если не нашли Object - создаем новый
                var objectNode = (XmlElement) signatureElement.SelectSingleNode(".//ds:Object", xnm);
                if (objectNode == null)
                {
                    objectNode = xmlBuilder.AddXmlDsigElement(signatureElement, "Object");
                }

                qualifyingPropertiesNode = xmlBuilder.AddXadesElement(objectNode, "QualifyingProperties");
            }

            // These ".//" lookups stay inside this signature's own elements.
            XmlElement unsignedPropertiesNode = (XmlElement) qualifyingPropertiesNode.SelectSingleNode(".//xades:UnsignedProperties", xnm);
            // Each container level is reused when present, so repeated calls share one
            // UnsignedSignatureProperties, while every call appends a new SignatureTimeStamp.
            if (unsignedPropertiesNode == null)
            {
                unsignedPropertiesNode = xmlBuilder.AddXadesElement(qualifyingPropertiesNode, "UnsignedProperties");
            }

            XmlElement unsignedSignaturePropertiesNode = (XmlElement) unsignedPropertiesNode.SelectSingleNode(".//xades:UnsignedSignatureProperties", xnm);
            if (unsignedSignaturePropertiesNode == null)
            {
                unsignedSignaturePropertiesNode = xmlBuilder.AddXadesElement(unsignedPropertiesNode, "UnsignedSignatureProperties");
            }

            // Создаём элемент временного штампа
            XmlElement signatureTimestampNode = xmlBuilder.AddXadesElement(unsignedSignaturePropertiesNode, "SignatureTimeStamp");

            // Ищем SignatureValue
            XmlNode nodeSignatureValue = signatureElement.SelectSingleNode("./ds:SignatureValue", xnm);
            // Only a direct child SignatureValue is found; if there is none this is null and the
            // Id step throws.
            string idSignatureValue = MergeSignatureValueId(nodeSignatureValue, xnm);

            // Информация о подписанном значении
            // В атрибуте uri указываем ссылку на значение подписи
            XmlElement elemHashDataInfo = xmlBuilder.AddXadesElement(signatureTimestampNode, "HashDataInfo");
            // The leading # makes the uri a same-document reference to the Id just ensured.
            xmlBuilder.AddAttribute(elemHashDataInfo, "uri", "#" + idSignatureValue);

            XmlElement elemEncapsulatedTimestamp = xmlBuilder.AddXadesElement(signatureTimestampNode, "EncapsulatedTimeStamp");

            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter xw = XmlWriter.Create(ms))
                {
                    // Only the SignatureValue element is serialised, so the digest covers that
                    // element and nothing else in the document.
                    nodeSignatureValue.WriteTo(xw);
                }
                ms.Seek(0, SeekOrigin.Begin);

                // Exclusive C14N turns the written XML into the byte form that is hashed.
                XmlDsigExcC14NTransform transform = new XmlDsigExcC14NTransform();
                transform.LoadInput(ms);
                using (var stream = (Stream)transform.GetOutput(typeof(Stream)))
                {
                    byte[] buffer;
                    // HashAlgorithm.Create resolves the URI through CryptoConfig, where
                    // CryptoConfigHelper.AddGostAlg registers the GOST digest URIs; an
                    // unregistered URI yields null.
                    using (HashAlgorithm alg = HashAlgorithm.Create(hashAlgorithmUri))
                    {
                        if (alg == null)
                            throw new ZalroRioException("Unknown digest algorith: " + hashAlgorithmUri);
                        buffer = alg.ComputeHash(stream);
                    }

                    // The provider receives the raw digest and returns the timestamp token bytes
                    // stored in EncapsulatedTimeStamp.
                    byte[] signature = timestampProvider(buffer);
                    elemEncapsulatedTimestamp.InnerText = Convert.ToBase64String(signature);
                }
            }
        }

        /// <summary>
        /// Устанавливает Id для узла SignatureValue
        /// </summary>
        /// <param name="nodeSignatureValue"></param>
        /// <param name="xnm"></param>
        private static string MergeSignatureValueId(XmlNode nodeSignatureValue, XmlNamespaceManager xnm)
        {
            // Returns the existing Id when it is non-empty; otherwise creates one and writes it
            // onto the node.
            string idSignatureValue = null;
            XmlAttribute attributeIdSignatureValue = null;

            if (nodeSignatureValue.Attributes != null)
            {
                attributeIdSignatureValue = nodeSignatureValue.Attributes["Id"];
                if (attributeIdSignatureValue != null)
                {
                    idSignatureValue = attributeIdSignatureValue.Value;
                }
            }

            // An Id attribute that is present but empty is filled in as well, reusing the
            // attribute.
            if (string.IsNullOrEmpty(idSignatureValue))
            {
                // A GUID in D format gives, for example,
                // signature-value-xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx, unique within the document
                // in practice.
                idSignatureValue = string.Format("signature-value-{0}", Guid.NewGuid().ToString("D"));
                if (attributeIdSignatureValue == null)
                {
                    attributeIdSignatureValue = nodeSignatureValue.OwnerDocument.CreateAttribute("Id");
                    nodeSignatureValue.Attributes.Append(attributeIdSignatureValue);
                }
                attributeIdSignatureValue.Value = idSignatureValue;
            }

            return idSignatureValue;
        }
    }
}
