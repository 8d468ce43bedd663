/*
 * Exclusive C14N transform whose digest is taken over the whole canonical output, read into memory
 * at once.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;

namespace ZalroRio.XmlSignature
{
    /// <inheritdoc />
    public class XmlDsigExcC14NWithDirectDigestTransform : XmlDsigExcC14NTransform
    {
        /// <inheritdoc /> 
        public override byte[] GetDigestedOutput(HashAlgorithm hash)
        {
            using (BinaryReader reader = new BinaryReader((Stream)GetOutput()))
            {
                byte[] bytes = reader.ReadBytes((int) reader.BaseStream.Length);
                string canonicalText = Encoding.UTF8.GetString(bytes);
                // Decoding and re-encoding as UTF-8 leaves well-formed text unchanged and turns
                // invalid byte sequences into U+FFFD before hashing.
                bytes = Encoding.UTF8.GetBytes(canonicalText);
                hash.ComputeHash(bytes);
                return hash.Hash;
            }
        }
    }
}
