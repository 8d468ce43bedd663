// Stand-in for the parts of CryptoPro .NET's ASN.1 runtime (Com.Objsys.Asn1.Runtime, CryptoPro.Asn1)
// that ZalroRio's CspBlobAsnDecoder calls; BouncyCastle does the DER work.
using System.Linq;
using Org.BouncyCastle.Asn1;

namespace Com.Objsys.Asn1.Runtime
{
    public class Asn1BerDecodeBuffer
    {
        public Asn1BerDecodeBuffer(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; private set; }
    }

    public class Asn1BerEncodeBuffer
    {
        public byte[] MsgCopy { get; internal set; }
    }

    public class Asn1ObjectIdentifier
    {
        public int[] mValue;

        public Asn1ObjectIdentifier(int[] value)
        {
            mValue = value;
        }

        internal static Asn1ObjectIdentifier FromDer(Asn1Encodable value)
        {
            return value == null ? null : new Asn1ObjectIdentifier(DerObjectIdentifier.GetInstance(value).Id.Split('.').Select(int.Parse).ToArray());
        }

        internal DerObjectIdentifier ToDer()
        {
            return new DerObjectIdentifier(string.Join(".", mValue));
        }
    }
}

namespace CryptoPro.Asn1.Gost28147_89_EncryptionSyntax
{
    public class Gost28147_89_ParamSet : Com.Objsys.Asn1.Runtime.Asn1ObjectIdentifier
    {
        public Gost28147_89_ParamSet(int[] value)
            : base(value)
        {
        }
    }
}

namespace CryptoPro.Asn1.GostR3410_2001_PKISyntax
{
    using Com.Objsys.Asn1.Runtime;
    using CryptoPro.Asn1.Gost28147_89_EncryptionSyntax;

    /// <summary>
    /// SEQUENCE { publicKeyParamSet OID, digestParamSet OID OPTIONAL, encryptionParamSet OID OPTIONAL }
    /// </summary>
    public class GostR3410_2001_PublicKeyParameters
    {
        public Asn1ObjectIdentifier publicKeyParamSet;
        public Asn1ObjectIdentifier digestParamSet;
        public Gost28147_89_ParamSet encryptionParamSet;

        public void Decode(Asn1BerDecodeBuffer buffer)
        {
            var sequence = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(buffer.Data));
            publicKeyParamSet = Asn1ObjectIdentifier.FromDer(sequence[0]);
            digestParamSet = sequence.Count > 1 ? Asn1ObjectIdentifier.FromDer(sequence[1]) : null;
            encryptionParamSet = sequence.Count > 2 ? new Gost28147_89_ParamSet(Asn1ObjectIdentifier.FromDer(sequence[2]).mValue) : null;
        }

        public void Encode(Asn1BerEncodeBuffer buffer)
        {
            var items = new Asn1EncodableVector(publicKeyParamSet.ToDer());
            if (digestParamSet != null)
                items.Add(digestParamSet.ToDer());
            if (encryptionParamSet != null)
                items.Add(encryptionParamSet.ToDer());
            buffer.MsgCopy = new DerSequence(items).GetDerEncoded();
        }
    }

    /// <summary>
    /// The public key as an OCTET STRING.
    /// </summary>
    public class GostR3410_2001_PublicKey
    {
        public byte[] mValue;

        public void Decode(Asn1BerDecodeBuffer buffer)
        {
            mValue = Asn1OctetString.GetInstance(Asn1Object.FromByteArray(buffer.Data)).GetOctets();
        }
    }
}
