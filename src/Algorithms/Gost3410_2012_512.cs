/*
 * Wraps one asymmetric key object, chosen at construction, and forwards each call to it. The
 * parameterless constructor picks the CryptoPro class when Helper reports CryptoPro installed, and
 * otherwise picks CspGost3410_2012_512 with Helper's default provider type. The CspParameters
 * constructor decides by provider type instead. Signing, verification, blob import and container
 * preload check which class is held and call that class's own method. XML conversion, key size,
 * algorithm names and disposal go through the AsymmetricAlgorithm base members.
 */
using System.Security.Cryptography;

using CryptoPro.Sharpei;
using ZalroRio.Helpers;
using ZalroRio.WinAPI;

namespace ZalroRio.Algorithms
{
  public class Gost3410_2012_512 : AsymmetricAlgorithm
  {
    /// <summary>
    /// Set once in a constructor and not null after that; every method relies on it being one of
    /// the two classes the constructors create.
    /// </summary>
    private readonly AsymmetricAlgorithm _asymmetricAlgorithm;

    public Gost3410_2012_512()
    {
      if (Helper.IsCryptoProInstalled())
      {
        _asymmetricAlgorithm = new Gost3410_2012_512CryptoServiceProvider();
      }
      else
      {
        // Without CryptoPro, the built-in class gets the provider type id returned by
        // Helper.GetDefaultGost3410CspTypeId.
        _asymmetricAlgorithm = new CspGost3410_2012_512(Helper.GetDefaultGost3410CspTypeId());
      }
    }

    public Gost3410_2012_512(CspParameters cspParameters)
    {
      // Only the CryptoPro provider type goes to the vendor class; every other type goes to the built-in one.
      if (cspParameters.ProviderType == CryptoProviderDefinitions.CryptoProCSP)
      {
        _asymmetricAlgorithm = new Gost3410_2012_512CryptoServiceProvider(cspParameters);
      }
      else
      {
        _asymmetricAlgorithm = new CspGost3410_2012_512(cspParameters);
      }
    }

    public void ImportCspBlob(byte[] rawData)
    {
      // The as-cast selects the vendor path; the hard cast below cannot fail, because the
      // constructors create only these two classes.
      var cryptoPro = _asymmetricAlgorithm as Gost3410_2012_512CryptoServiceProvider;
      if (cryptoPro != null)
      {
        cryptoPro.ImportCspBlob(rawData);
        return;
      }
      var cspAlgorithm = (CspGost3410_2012_512)_asymmetricAlgorithm;
      cspAlgorithm.ImportCspBlob(rawData);
    }

    public void PreloadContainer()
    {
      var cryptoPro = _asymmetricAlgorithm as Gost3410_2012_512CryptoServiceProvider;
      if (cryptoPro != null)
      {
        cryptoPro.PreloadContainer();
        return;
      }
      var cspAlgorithm = (CspGost3410_2012_512)_asymmetricAlgorithm;
      cspAlgorithm.PreloadContainer();
    }

    public byte[] SignHash(byte[] hash)
    {
      var cryptoPro = _asymmetricAlgorithm as Gost3410_2012_512CryptoServiceProvider;
      if (cryptoPro != null)
      {
        return cryptoPro.SignHash(hash);
      }
      var cspAlgorithm = (CspGost3410_2012_512)_asymmetricAlgorithm;
      // The built-in class signs an already computed hash through its own method name; the hash is
      // passed unchanged.
      return cspAlgorithm.SignDataGost3411_2012_512HashValue(hash);
    }


    public bool VerifyHash(byte[] hash, byte[] signature)
    {
      var cryptoPro = _asymmetricAlgorithm as Gost3410_2012_512CryptoServiceProvider;
      if (cryptoPro != null)
      {
        // The vendor class exposes hash verification as VerifySignature, so the same two arguments
        // go through in the same order.
        return cryptoPro.VerifySignature(hash, signature);
      }
      var cspAlgorithm = (CspGost3410_2012_512)_asymmetricAlgorithm;
      return cspAlgorithm.VerifyGost3411_2012_512HashSignature(hash, signature);
    }

    public override void FromXmlString(string xmlString)
    {
      _asymmetricAlgorithm.FromXmlString(xmlString);
    }

    public override string ToXmlString(bool includePrivateParameters)
    {
      return _asymmetricAlgorithm.ToXmlString(includePrivateParameters);
    }

    public override int KeySize
    {
      get { return _asymmetricAlgorithm.KeySize; }
    }

    public override string SignatureAlgorithm
    {
      get { return _asymmetricAlgorithm.SignatureAlgorithm; }
    }

    public override string KeyExchangeAlgorithm
    {
      get { return _asymmetricAlgorithm.KeyExchangeAlgorithm; }
    }

    /// <summary>
    /// The wrapped object is disposed only on an explicit Dispose and not from a finalizer run,
    /// where it may already have been finalized.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
        _asymmetricAlgorithm.Dispose();
      base.Dispose(disposing);
    }
  }
}
