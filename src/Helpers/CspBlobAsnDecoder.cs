/*
 * Turns a public key and its parameters, both given as BER-encoded ASN.1, into a key blob with a
 * 16-byte header. DecodePublicKeyObject fills a Gost3410CspObject from the two inputs.
 * EncodePublicBlob then re-encodes the parameters and appends the raw key bytes. The parameter
 * OIDs travel through the object as dotted strings, converted by ToAsnString on decode and by
 * FromString on encode.
 */
using System;

using CryptoPro.Asn1;
using CryptoPro.Asn1.Gost28147_89_EncryptionSyntax;
using CryptoPro.Asn1.GostR3410_2001_PKISyntax;
using Com.Objsys.Asn1.Runtime;
using ZalroRio.WinAPI;

namespace ZalroRio.Helpers
{
  class CspBlobAsnDecoder
  {
    /// <summary>
    /// Holds the decoded fields between the decode and encode steps; PrivateKey is not set anywhere
    /// in this class.
    /// </summary>
    internal class Gost3410CspObject
    {
      internal string DigestParamSet;
      internal string EncryptionParamSet;
      internal byte[] PrivateKey;
      internal byte[] PublicKey;
      internal string PublicKeyParamSet;
    }

    public static byte[] DecodePublicKeyObject(byte[] encodedKeyValue, byte[] encodedParameters)
    {
      var data = new Gost3410CspObject();
      DecodeParameters(encodedParameters, data);
      DecodePublicKey(encodedKeyValue, data);
      return EncodePublicBlob(data);
    }

    private static void DecodeParameters(byte[] data, Gost3410CspObject cspObject)
    {
      var buffer = new Asn1BerDecodeBuffer(data);
      var decoder = new GostR3410_2001_PublicKeyParameters();
      decoder.Decode(buffer);
      cspObject.DigestParamSet = ToAsnString(decoder.digestParamSet);
      cspObject.EncryptionParamSet = ToAsnString(decoder.encryptionParamSet);
      cspObject.PublicKeyParamSet = ToAsnString(decoder.publicKeyParamSet);
    }

    private static void DecodePublicKey(byte[] encodedKeyValue, Gost3410CspObject cspObject)
    {
      var buffer = new Asn1BerDecodeBuffer(encodedKeyValue);
      var decoder = new GostR3410_2001_PublicKey();
      decoder.Decode(buffer);
      cspObject.PublicKey = decoder.mValue;
    }

    private static byte[] EncodePublicBlob(Gost3410CspObject cspObject)
    {
      if (cspObject == null)
        throw new ArgumentNullException("cspObject");

      byte[] encodedParameters = EncodeParameters(cspObject);
      // Layout: 16 header bytes, then the encoded parameters, then the key bytes; header bytes 2
      // and 3 stay zero.
      byte[] encodedPublicBlob = new byte[16 + encodedParameters.Length + cspObject.PublicKey.Length];
      encodedPublicBlob[0] = 6;
      encodedPublicBlob[1] = 32;
      // The header integers are written with BitConverter, so they take the machine's byte order.
      Array.Copy(BitConverter.GetBytes(CryptoProviderAlg.SignGost3410_2001), 0, encodedPublicBlob, 4, 4);
      Array.Copy(BitConverter.GetBytes(826753357), 0, encodedPublicBlob, 8, 4);
      Array.Copy(BitConverter.GetBytes(512), 0, encodedPublicBlob, 12, 4);
      Array.Copy(encodedParameters, 0, encodedPublicBlob, 16, encodedParameters.Length);
      // The key starts right after the parameters: with 20 parameter bytes and a 64-byte key, the
      // array is 100 bytes long and the key occupies 36 to 99.
      Array.Copy(cspObject.PublicKey, 0, encodedPublicBlob, 16 + encodedParameters.Length, cspObject.PublicKey.Length);

      return encodedPublicBlob;
    }

    private static byte[] EncodeParameters(Gost3410CspObject cspObject)
    {
      Asn1BerEncodeBuffer buffer = new Asn1BerEncodeBuffer();
      // A null param-set string stays a null field, because FromString and
      // CreateGost2814789ParamSet both pass null through.
      var gostU3410PublicKeyParameters = new GostR3410_2001_PublicKeyParameters()
                                           {
                                             digestParamSet = FromString(cspObject.DigestParamSet),
                                             encryptionParamSet = CreateGost2814789ParamSet(cspObject.EncryptionParamSet),
                                             publicKeyParamSet = FromString(cspObject.PublicKeyParamSet),
                                           };
      gostU3410PublicKeyParameters.Encode(buffer);
      return buffer.MsgCopy;
    }

    private static Gost28147_89_ParamSet CreateGost2814789ParamSet(string val)
    {
      // The encryption parameter set is a separate ASN.1 type, so it is built from the parsed
      // OID's component array.
      return val == null ? null : new Gost28147_89_ParamSet(FromString(val).mValue);
    }

    private static Asn1ObjectIdentifier FromString(string oid)
    {
      if (oid == null)
        return null;
      // The array is sized by counting dots: "1.2.643" has two dots, so it gets three slots and
      // parses to 1, 2 and 643.
      int ncomps = 1;
      foreach (var ch in oid)
      {
        if (ch == '.')
          ncomps++;
      }
      var val = new int[ncomps];
      for (int i = 0, j = 0; i < oid.Length; j++)
      {
        // Each component must start with a digit, so a leading dot, two dots in a row or a letter
        // throws CryptographicException. An empty string skips this loop and yields a single
        // component, 0.
        if (!char.IsDigit(oid[i]))
          throw new System.Security.Cryptography.CryptographicException("Asn1ObjectIdentifier");
        int n = 0;
        while (i < oid.Length)
        {
          char ch = oid[i++];
          if (ch == '.')
            break;
          if (!char.IsDigit(ch))
            throw new System.Security.Cryptography.CryptographicException("Asn1ObjectIdentifier");
          n *= 10;
          n += (ch - '0');
        }
        val[j] = n;
      }
      return new Asn1ObjectIdentifier(val);
    }

    private static string ToAsnString(Asn1ObjectIdentifier id)
    {
      if (id == null)
        return null;
      // Each component gets a leading dot and the first dot is cut off at the end, giving the
      // dotted form that FromString reads back.
      var sb = new System.Text.StringBuilder(id.mValue.Length*10);
      foreach (var n in id.mValue)
      {
        sb.Append(".");
        sb.Append(n);
      }
      return sb.ToString().Substring(1);
    }
  }
}
