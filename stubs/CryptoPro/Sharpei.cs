// Stand-in for CryptoPro .NET's CryptoPro.Sharpei hash and GOST R 34.10 key classes, with only the
// members ZalroRio calls; BouncyCastle does the hashing and signing.
// Key containers are plain text files <container>.key in the folder that ZALRORIO_KEY_CONTAINERS
// names: the first line is the curve's OID, the second the private key in hex (big-endian).
// Signatures are s||r, big-endian; the hash is read as a little-endian number, as GOST R 34.10 does.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace CryptoPro.Sharpei
{
    public abstract class GostDigestStandIn : HashAlgorithm
    {
        private readonly IDigest _digest;

        protected GostDigestStandIn(IDigest digest)
        {
            _digest = digest;
            HashSizeValue = digest.GetDigestSize() * 8;
        }

        public override void Initialize()
        {
            _digest.Reset();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _digest.BlockUpdate(array, ibStart, cbSize);
        }

        protected override byte[] HashFinal()
        {
            var result = new byte[_digest.GetDigestSize()];
            _digest.DoFinal(result, 0);
            return result;
        }
    }

    /// <summary>GOST R 34.11-94 with the CryptoPro parameters.</summary>
    public class Gost3411CryptoServiceProvider : GostDigestStandIn
    {
        public Gost3411CryptoServiceProvider() : base(new Gost3411Digest()) { }
    }

    public class Gost3411_2012_256CryptoServiceProvider : GostDigestStandIn
    {
        public Gost3411_2012_256CryptoServiceProvider() : base(new Gost3411_2012_256Digest()) { }
    }

    public class Gost3411_2012_512CryptoServiceProvider : GostDigestStandIn
    {
        public Gost3411_2012_512CryptoServiceProvider() : base(new Gost3411_2012_512Digest()) { }
    }

    public abstract class Gost3410KeyStandIn : AsymmetricAlgorithm
    {
        private readonly CspParameters _parameters;
        private ECPublicKeyParameters _publicKey;
        private ECPrivateKeyParameters _privateKey;

        protected Gost3410KeyStandIn(CspParameters parameters, int keySize)
        {
            _parameters = parameters;
            LegalKeySizesValue = new[] { new KeySizes(keySize, keySize, 0) };
            KeySizeValue = keySize;
        }

        /// <summary>
        /// The blob is a 16-byte header, the DER key parameters, then X and Y, each little-endian.
        /// </summary>
        public void ImportCspBlob(byte[] rawData)
        {
            var input = new Asn1InputStream(new MemoryStream(rawData, 16, rawData.Length - 16));
            var parameters = Asn1Sequence.GetInstance(input.ReadObject());
            var key = rawData.Skip(16 + parameters.GetDerEncoded().Length).ToArray();
            var domain = Curve(DerObjectIdentifier.GetInstance(parameters[0]).Id);
            var x = new BigInteger(1, key.Take(key.Length / 2).Reverse().ToArray());
            var y = new BigInteger(1, key.Skip(key.Length / 2).Reverse().ToArray());
            _publicKey = new ECPublicKeyParameters(domain.Curve.CreatePoint(x, y), domain);
        }

        public void PreloadContainer()
        {
            if (_privateKey != null)
                return;
            var folder = Environment.GetEnvironmentVariable("ZALRORIO_KEY_CONTAINERS") ?? ".";
            // The stub takes only KeyContainerName from the CspParameters. The provider type and
            // the flags play no part here, whereas CryptoPro uses the provider type to choose the
            // cryptographic provider that holds the container.
            var path = Path.Combine(folder, _parameters.KeyContainerName + ".key");
            if (!File.Exists(path))
                throw new CryptographicException("Keyset does not exist: " + _parameters.KeyContainerName);
            var lines = File.ReadAllLines(path);
            _privateKey = new ECPrivateKeyParameters(new BigInteger(lines[1].Trim(), 16), Curve(lines[0].Trim()));
        }

        public byte[] SignHash(byte[] hash)
        {
            PreloadContainer();
            var signer = new ECGost3410Signer();
            signer.Init(true, new ParametersWithRandom(_privateKey, new SecureRandom()));
            var rs = signer.GenerateSignature(hash);
            var half = KeySizeValue / 16;
            return rs[1].ToByteArrayUnsigned().Pad(half).Concat(rs[0].ToByteArrayUnsigned().Pad(half)).ToArray();
        }

        public bool VerifySignature(byte[] hash, byte[] signature)
        {
            var signer = new ECGost3410Signer();
            signer.Init(false, _publicKey);
            var half = signature.Length / 2;
            var s = new BigInteger(1, signature, 0, half);
            var r = new BigInteger(1, signature, half, half);
            return signer.VerifySignature(hash, r, s);
        }

        public override string SignatureAlgorithm
        {
            get { return null; }
        }

        public override string KeyExchangeAlgorithm
        {
            get { return null; }
        }

        public override void FromXmlString(string xmlString)
        {
            throw new NotSupportedException();
        }

        public override string ToXmlString(bool includePrivateParameters)
        {
            throw new NotSupportedException();
        }

        private static ECDomainParameters Curve(string oid)
        {
            var domain = ECGost3410NamedCurves.GetByOid(new DerObjectIdentifier(oid));
            if (domain == null)
                throw new CryptographicException("Unknown GOST R 34.10 parameter set: " + oid);
            return domain;
        }
    }

    internal static class ByteArrayExtensions
    {
        public static byte[] Pad(this byte[] value, int length)
        {
            return new byte[Math.Max(0, length - value.Length)].Concat(value).ToArray();
        }
    }

    public class Gost3410CryptoServiceProvider : Gost3410KeyStandIn
    {
        public Gost3410CryptoServiceProvider() : this(new CspParameters(75)) { }

        public Gost3410CryptoServiceProvider(CspParameters parameters) : base(parameters, 512) { }
    }

    public class Gost3410_2012_256CryptoServiceProvider : Gost3410KeyStandIn
    {
        public Gost3410_2012_256CryptoServiceProvider() : this(new CspParameters(75)) { }

        public Gost3410_2012_256CryptoServiceProvider(CspParameters parameters) : base(parameters, 512) { }
    }

    public class Gost3410_2012_512CryptoServiceProvider : Gost3410KeyStandIn
    {
        public Gost3410_2012_512CryptoServiceProvider() : this(new CspParameters(75)) { }

        public Gost3410_2012_512CryptoServiceProvider(CspParameters parameters) : base(parameters, 1024) { }
    }
}
