/*
 * Round-trips an EnvelopedData message. The sender encrypts base64 content for the public
 * certificate from user.pem, using an algorithm set by OID and key length. A receiver holding the
 * same certificate with its private key from the PFX then decrypts it. The test checks that the
 * content, the algorithm OID and the key length all come back.
 */
using System;
using System.Text;
using Xunit;

namespace ZalroRio.Tests
{
    public class EnvelopedDataTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheContent()
        {
            // Content is base64 text of the bytes, not the text itself, and the receiver must give
            // back the same base64.
            var content = Convert.ToBase64String(Encoding.UTF8.GetBytes("secret text"));
            var sender = new EnvelopedData { Content = content };
            // 1.2.840.113549.3.2 is RC2 in CBC mode, here with a 128-bit key.
            sender.Algorithm = new SymmetricAlgorithmIdentifier { Oid = "1.2.840.113549.3.2", KeyLength = 128 };
            sender.Recipients.Add(TestData.Import("user.pem"));
            var message = sender.Encrypt();

            var receiver = new EnvelopedData();
            receiver.Recipients.Add(TestData.Import("user.pfx.b64"));
            receiver.Decrypt(message);

            Assert.Equal(content, receiver.Content);
            // The receiver set no algorithm, so these values must come from the decrypted message.
            Assert.Equal("1.2.840.113549.3.2", receiver.Algorithm.Oid);
            Assert.Equal(128, receiver.Algorithm.KeyLength);
        }
    }
}
