/*
 * Holds the settings for one signer: the certificate, how much of its chain to include, and the
 * authenticated attributes. SignerOptionsHelper maps those chain options onto X509IncludeOption.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace ZalroRio
{
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  [ProgId("SystematicCOM.Signer")]
  [Guid("C6BE3890-99C3-4C02-B3EE-D37E0D99252D")]
  [ComDefaultInterface(typeof(ISigner))]
  public class Signer : ISigner
  {
    public Signer()
    {
      // The attributes object is created here and cannot be replaced from outside, so callers work
      // on this one instance.
      AuthenticatedAttributes = new AuthenticatedAttributes();
    }
    
    public ICertificate Certificate { get; set; }

    int ISigner.Options
    {
      get { return (int)Options; }
      // COM callers set an int that is cast without a check; a value outside the three handled
      // options fails only later, when ToX509 throws ArgumentOutOfRangeException.
      set { Options = (SignerOptions) value; }
    }

    public SignerOptions Options { get; set; }

    public IAuthenticatedAttributes AuthenticatedAttributes { get; private set; }
  }

  internal static class SignerOptionsHelper
  {
    public static X509IncludeOption ToX509(SignerOptions option)
    {
      switch (option)
      {
        case SignerOptions.ExcludeRoot:
          return X509IncludeOption.ExcludeRoot;
        case SignerOptions.WholeChain:
          return X509IncludeOption.WholeChain;
        case SignerOptions.EndCertOnly:
          return X509IncludeOption.EndCertOnly;
      }
      throw new ArgumentOutOfRangeException("option");
    }
  }
}
