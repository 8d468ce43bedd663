/*
 * Exposes a certificate's public key to COM. The key value and its parameters come from the
 * framework PublicKey's encoded fields, as OID strings and Base64 text. The algorithm identifier
 * is built lazily from the key object.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ZalroRio.Helpers;

namespace ZalroRio
{
    [System.Runtime.InteropServices.Guid("3A2B0653-10AA-4722-B409-5908BEBCEEB1")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IPublicKey))]
    public class PublicKey : IPublicKey
    {
        private readonly System.Security.Cryptography.X509Certificates.PublicKey _nativePublicKey;
        private IAsymmetricAlgorithmIdentifier _algorithmIdentifier;

        public PublicKey(System.Security.Cryptography.X509Certificates.PublicKey nativePublicKey)
        {
            _nativePublicKey = nativePublicKey;
        }

        #region Implementation of IPublicKey

        public IAsymmetricAlgorithmIdentifier AlgorithmIdentifier
        {
            get
            {
                // Built on the first read and cached, so later reads reuse it. If GetKey or the
                // identifier's constructor throws, the field stays null and the next read tries
                // again.
                if (_algorithmIdentifier == null)
                {
                    _algorithmIdentifier = new AsymmetricAlgorithmIdentifier(_nativePublicKey.GetKey());
                }
                return _algorithmIdentifier;
            }
        }

        public string KeyValueOid
        {
            get { return _nativePublicKey.EncodedKeyValue.Oid.Value; }
        }

        public string KeyValueRawData
        {
            // Base64 turns the raw bytes into text for COM; for example, the bytes 01 02 03 become
            // AQID.
            get { return Convert.ToBase64String(_nativePublicKey.EncodedKeyValue.RawData); }
        }


        public string ParametersOid
        {
            get { return _nativePublicKey.EncodedParameters.Oid.Value; }
        }

        public string ParametersRawData
        {
            get { return Convert.ToBase64String(_nativePublicKey.EncodedParameters.RawData); }
        }
        #endregion
    }
}
