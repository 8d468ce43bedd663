/*
 * Exposes an X509Certificate2Collection to COM and hands out ICertificate wrappers for its
 * members. Item creates a Certificate wrapper the first time an index is requested and returns
 * that same object on later calls. The cache must therefore stay aligned with the collection's
 * indexes, and Add and Remove update both together. Find and Select build new Certificates objects
 * over new collections, and each of these starts with an empty cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using ZalroRio.Helpers;

namespace ZalroRio
{
  [ClassInterface(ClassInterfaceType.AutoDual)]
  [ProgId("SystematicCOM.Certificates")]
  [ComVisible(true)]
  [Guid("70587F81-4C57-45B5-9932-FF7C91849B6E")]
  [ComDefaultInterface(typeof(ICertificates))]
  public class Certificates : ICertificates
  {
    private readonly X509Certificate2Collection _certificates;

    public Certificates()
      : this(new X509Certificate2Collection())
    {
    }

    /// <summary>
    /// Keyed by collection index; Remove moves the keys after the removed one down.
    /// </summary>
    private readonly Dictionary<int, ICertificate> _internalCache = new Dictionary<int, ICertificate>();

    public Certificates(X509Certificate2Collection certificates)
    {
      _certificates = certificates;
    }

    internal X509Certificate2Collection NativeCertificates { get { return _certificates; } }

    public int Count { get { return _certificates.Count; } }

    /// <summary>
    /// An index out of range throws from the collection indexer before anything is cached.
    /// </summary>
    public ICertificate Item(int index)
    {
      if (!_internalCache.ContainsKey(index))
      {
        _internalCache.Add(index, new Certificate(_certificates[index]));
      }
      return _internalCache[index];
    }

    public ICertificates Find(int findType, object value, object validOnlyParam)
    {
      // validOnly falls back to false through Helper.GetOptional; findType is cast straight to
      // X509FindType, so the int must match that enum's values.
      var validOnly = Helper.GetOptional(validOnlyParam, Convert.ToBoolean, false);
      return new Certificates(_certificates.Find((X509FindType)findType, value, validOnly));
    }

    public ICertificates Select(object titleParam, object displayStringParam, object multipleParam)
    {
      string title = Helper.GetOptional(titleParam, Convert.ToString, string.Empty);
      string displayString = Helper.GetOptional(displayStringParam, Convert.ToString, string.Empty);
      bool multiple = Helper.GetOptional(multipleParam, Convert.ToBoolean, false);

      // SelectFromCollection shows the Windows certificate picker, and the new collection holds
      // only the certificates chosen there.
      return new Certificates(X509Certificate2UI.SelectFromCollection(_certificates, title, displayString, multiple ? X509SelectionFlag.MultiSelection : X509SelectionFlag.SingleSelection));
    }

    public void Add(ICertificate certificate)
    {
      // The caller's own wrapper is cached at the index Add returns, so Item later returns that
      // object rather than a new Certificate.
      var index = NativeCertificates.Add(Helper.ExtractDotNetCertificate(certificate));
      if(!_internalCache.ContainsKey(index))
      {
        _internalCache.Add(index, certificate);
      }
    }

    /// <summary>
    /// The wrapper cached for the removed index is dropped, and the wrappers after it move down
    /// with the collection.
    /// </summary>
    public void Remove(ICertificate certificate)
    {
      // The index is read before removal because afterwards the certificate is no longer in the
      // collection; -1 means it was not found and leaves the cache untouched.
      int key = NativeCertificates.IndexOf(Helper.ExtractDotNetCertificate(certificate));
      NativeCertificates.Remove(Helper.ExtractDotNetCertificate(certificate));
      if(key >= 0)
      {
        _internalCache.Remove(key);
        // Keys move in ascending order so each slot is freed before the next entry lands in it:
        // with cached 0, 1, 2, 3 and key 1, entry 1 is dropped, 2 moves to 1 and 3 moves to 2.
        // ToList copies the keys first because the loop changes the dictionary.
        foreach (var index in _internalCache.Keys.Where(cachedIndex => cachedIndex > key).OrderBy(cachedIndex => cachedIndex).ToList())
        {
          _internalCache[index - 1] = _internalCache[index];
          _internalCache.Remove(index);
        }
      }
    }
  }
}
