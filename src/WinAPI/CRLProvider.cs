/*
 * Parses a binary CRL with CryptoAPI into a managed CRLInfo. ExtractCRLInfo pins the input and
 * lets CryptQueryObject build a CRL context. It then reads the context's CRL_INFO structure and
 * copies the issuer, dates, CRL number and each revoked entry with its extensions into managed
 * objects. EnumerateNativeArray walks native arrays of structures by pointer, and the FILETIME and
 * blob helpers convert single fields. Everything is copied out before the finally block frees the
 * context, because the native pointers are no longer valid after that.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

namespace ZalroRio.WinAPI
{
  class CRLProvider
  {
    private const int CERT_X500_NAME_STR = 3;

    public static CRLInfo ExtractCRLInfo(byte[] binaryData)
    {
      CRLInfo crlInfo = new CRLInfo();

      GCHandle pinnedBinaryData = new GCHandle();
      GCHandle pinnedStruct = new GCHandle();

      IntPtr pCrl = IntPtr.Zero;
      IntPtr pCrlInfo = IntPtr.Zero;

      try
      {
        // The array is pinned so the garbage collector cannot move it while CryptoAPI reads
        // through pbData; the blob structure is pinned too, because its address is what the query
        // receives.
        pinnedBinaryData = GCHandle.Alloc(binaryData, GCHandleType.Pinned);
        var blob = new WinCryptoApiInvoke.CRYPTOAPI_BLOB() { cbData = binaryData.Length, pbData = pinnedBinaryData.AddrOfPinnedObject() };

        pinnedStruct = GCHandle.Alloc(blob, GCHandleType.Pinned);

        bool result = WinCryptoApiInvoke.CryptQueryObject(
        2, //CERT_QUERY_OBJECT_BLOB  
        pinnedStruct.AddrOfPinnedObject(),
        8, //CERT_QUERY_CONTENT_FLAG_CRL 
        2, //CERT_QUERY_FORMAT_FLAG_BINARY
        0,
        IntPtr.Zero,
        IntPtr.Zero,
        IntPtr.Zero,
        ref pCrlInfo,
        IntPtr.Zero,
        ref pCrl);

        if (!result)
        {
          throw new Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }

        // Two hops are needed: the context points to a CRL_INFO, which holds the fields and the
        // native arrays of extensions and entries.
        var crlContext = (WinCryptoApiInvoke.CRL_CONTEXT)System.Runtime.InteropServices.Marshal.PtrToStructure(pCrl, typeof(WinCryptoApiInvoke.CRL_CONTEXT));
        var crl = (WinCryptoApiInvoke.CRL_INFO)System.Runtime.InteropServices.Marshal.PtrToStructure(crlContext.pCrlInfo, typeof(WinCryptoApiInvoke.CRL_INFO));

        crlInfo.Issuer = CertBlobToStr(crl.Issuer);
        crlInfo.ValidFromDate = FileTimeToDateTime(crl.ThisUpdate);
        crlInfo.ValidToDate = FileTimeToDateTime(crl.NextUpdate);
        crlInfo.SerialNumber = string.Empty;

        var crlExt = ExtractExtensions(crl.rgExtension, crl.cExtension);
        foreach (var ext in crlExt)
        {
          if (ext.Oid == "2.5.29.20")
          {
            foreach (var b in ext.RawData)
            {
              crlInfo.SerialNumber += b.ToString("X").PadLeft(2, '0');
            }
          }
        }

        foreach (var entry in EnumerateNativeArray<WinCryptoApiInvoke.CRL_ENTRY>(crl.rgCRLEntry, crl.cCRLEntry))
        {
          var sn = string.Empty;

          IntPtr ptr = entry.SerialNumber.pbData;
          // CryptoAPI stores integer serial numbers least significant byte first, so each byte is
          // placed in front: bytes 34 12 give "1234". PadLeft keeps a byte such as 0x0A as "0A".
          for (int i = 0; i < entry.SerialNumber.cbData; i++)
          {
            var b = Marshal.ReadByte(ptr);
            sn = b.ToString("X").PadLeft(2, '0') + sn;
            ptr += Marshal.SizeOf(typeof(byte));
          }

          crlInfo.Entries.Add(new CRLInfo.CRLEntry()
          {
            SerialNumber = sn,
            RevocationDate = FileTimeToDateTime(entry.RevocationDate),
            Extensions = ExtractExtensions(entry.rgExtension, entry.cExtension)
          });
        }
      }
      finally
      {
        // Each release is guarded, so a failure part way through frees only what was actually
        // taken.
        if (pinnedBinaryData.IsAllocated)
        {
          pinnedBinaryData.Free();
        }
        if (pinnedStruct.IsAllocated)
        {
          pinnedStruct.Free();
        }
        if(pCrl != IntPtr.Zero)
        {
          WinCryptoApiInvoke.CertFreeCRLContext(pCrl);
        }
      }
      return crlInfo;
    }

    /// <summary>
    /// Copies each extension's value bytes into a managed array so the result outlives the CRL
    /// context.
    /// </summary>
    private static List<CRLInfo.CRLEntry.CRLEntryExtension> ExtractExtensions(IntPtr pExtension, int count)
    {
      var result = new List<CRLInfo.CRLEntry.CRLEntryExtension>();
      foreach (var extension in EnumerateNativeArray<WinCryptoApiInvoke.CERT_EXTENSION>(pExtension, count))
      {
        var data = new byte[extension.Value.cbData];
        Marshal.Copy(extension.Value.pbData, data, 0, data.Length);
        result.Add(new CRLInfo.CRLEntry.CRLEntryExtension()
        {
          IsCritical = extension.fCritical,
          RawData = data,
          Oid = extension.pszObjId
        });
      }
      return result;
    }

    /// <summary>
    /// Lazy: each structure is read only when the loop asks for it, so the enumeration must finish
    /// while the native memory is still valid. The pointer advances by the marshaled size of T, and
    /// a count of 0 yields nothing.
    /// </summary>
    public static IEnumerable<T> EnumerateNativeArray<T>(IntPtr pItem, int count)
    {
      for (int i = 0; i < count; i++)
      {
        yield return (T)Marshal.PtrToStructure(pItem, typeof(T));
        pItem += Marshal.SizeOf(typeof(T));
      }
    }

    /// <summary>
    /// Joins the two 32-bit halves into one 64-bit value; FromFileTime converts it to local time.
    /// </summary>
    public static DateTime FileTimeToDateTime(WinCryptoApiInvoke.FILETIME filetime)
    {
      ulong high = (ulong)filetime.dwHighDateTime;
      high <<= 32;
      ulong n = high + (ulong)filetime.dwLowDateTime;
      return DateTime.FromFileTime((long)n);
    }

    public static byte[] CertBlobToBytes(WinCryptoApiInvoke.CRYPTOAPI_BLOB blob)
    {
      var result = new byte[blob.cbData];
      int i = 0;
      // Reads the blob one byte at a time through EnumerateNativeArray<byte>, which advances the
      // pointer by one byte each step.
      foreach (var entry in EnumerateNativeArray<byte>(blob.pbData, blob.cbData))
      {        
        result[i] = entry;
        i++;
      }
      return result;
    }

    public static string CertBlobToStr(WinCryptoApiInvoke.CRYPTOAPI_BLOB blob)
    {
      // The first call, with a null buffer and size 0, returns the length needed, terminator
      // included; the second call fills a StringBuilder of that length. A result of 0 or less from
      // either call throws ZalroRioException with the last Win32 error.
      int len = WinCryptoApiInvoke.CertNameToStr(WinCryptoApiInvoke.X509_ASN_ENCODING | WinCryptoApiInvoke.PKCS_7_ASN_ENCODING, ref blob, CERT_X500_NAME_STR, null, 0);
      if (len <= 0)
      {
        throw new ZalroRioException("CertNameToStr error #" + Marshal.GetLastWin32Error());
      }
      var sb = new StringBuilder(len);
      len = WinCryptoApiInvoke.CertNameToStr( WinCryptoApiInvoke.X509_ASN_ENCODING | WinCryptoApiInvoke.PKCS_7_ASN_ENCODING, ref blob, CERT_X500_NAME_STR, sb, len);
      if (len <= 0)
      {
        throw new ZalroRioException("CertNameToStr error #" + Marshal.GetLastWin32Error());
      }
      return sb.ToString();
    }
  }
}
