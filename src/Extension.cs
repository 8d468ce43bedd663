/*
 * Presents one X509Extension to COM as read-only properties: the OID value and its friendly name,
 * the critical flag, and the raw bytes as text.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ZalroRio
{
  [ClassInterface(ClassInterfaceType.None)]
  [ComDefaultInterface(typeof(IExtension))]
  [Guid("3F39A090-F7F5-467A-A29B-C880FEF8FC44")]
  [ComVisible(true)]
  public class Extension : IExtension
  {
    private readonly X509Extension _extension;
    

    public Extension(X509Extension extension)
    {
      _extension = extension;
    }

    public string Oid
    {
      get { return _extension.Oid.Value; }
    }

    public string FriendlyName
    {
      get { return _extension.Oid.FriendlyName; }
    }

    public string RawData
    {
      // Base64 lets the raw bytes reach COM callers as a string; an empty RawData gives an empty
      // string.
      get { return Convert.ToBase64String(_extension.RawData); }
    }

    public bool IsCritical
    {
      get { return _extension.Critical; }
    }
  }
}
