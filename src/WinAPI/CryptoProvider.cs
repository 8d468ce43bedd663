/*
 * Wraps a CryptoAPI provider context together with the key and hash handles made on it. The Open
 * overloads map CspParameters onto CryptAcquireContext flags, and the blob overload also imports a
 * public key for verification. LoadContainerKeys fetches the container's key on demand. Hash
 * objects are created through CryptoProviderHash and recorded in a locked list, so Dispose can
 * destroy any still open before it releases the context. Failures raise CryptoProviderException
 * carrying the last error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalroRio.WinAPI.Handles;
using System.Security.Cryptography;

namespace ZalroRio.WinAPI
{
    /// <summary>
    /// Algorithm identifiers; CreateHash passes one of the hash values on to CryptoProviderHash.
    /// </summary>
    public class CryptoProviderAlg
    {
        public const uint HashGost3411_94 = 32798u;
        public const uint HashGost3411_2012_256 = 32801u;
        public const uint HashGost3411_2012_512 = 32802u;

        public const uint SignGost3410_2001 = 11811u;
        public const uint SignGost3410_2012_256 = 11826u;
        public const uint SignGost3410_2012_512 = 11827u;
    }


    public class CryptoProvider : IDisposable
    {
        public static CryptoProvider Open(int providerType)
        {
            // Empty flags and no container name make the context verify-only, through the check in
            // the next overload.
            return Open(new CspParameters(providerType) { Flags = CspProviderFlags.NoFlags });
        }

        public static CryptoProvider Open(CspParameters cspParameters)
        {
            CryptoProvider provider = new CryptoProvider(cspParameters.ProviderType);

            // Of the managed flags only these two have CryptAcquireContext counterparts; the others
            // are about keys, not the context.
            uint providerFlags = (cspParameters.Flags & CspProviderFlags.UseMachineKeyStore) != 0 ? WinCrypto.CRYPT_MACHINE_KEYSET : 0;
            if ((cspParameters.Flags & CspProviderFlags.NoPrompt) != 0)
                providerFlags |= WinCrypto.CRYPT_SILENT;

            // A verify-only context is requested only when there is no container name and no flag
            // at all. For example, new CspParameters(75) gives CRYPT_VERIFYCONTEXT, while setting
            // NoPrompt gives only CRYPT_SILENT and opens the default container.
            if (string.IsNullOrEmpty(cspParameters.KeyContainerName) && (cspParameters.Flags == CspProviderFlags.NoFlags))
            {
                providerFlags |= WinCrypto.CRYPT_VERIFYCONTEXT;
            }

            // The handle object is created before the call so the P/Invoke can fill it by
            // reference. On failure it is disposed along with the provider before the exception is
            // thrown.
            provider._hCryptProv = new SafeProvHandle();
            if (WinCryptoApiInvoke.CryptAcquireContext(ref provider._hCryptProv, cspParameters.KeyContainerName, cspParameters.ProviderName, (uint)cspParameters.ProviderType, providerFlags))
            {
                // Kept for CryptGetUserKey and CryptSignHash, which take it as the key spec.
                provider._keyNumber = cspParameters.KeyNumber;

                return provider;
            }

            provider.Dispose();
            throw new CryptoProviderException(string.Format("Cannot create crypto provider of type \"{0}\" because of \"{1}\"", cspParameters.ProviderType, CryptoProviderException.GetLastErrorText()));
        }

        public static CryptoProvider Open(byte[] publicKeyBlob, int providerType)
        {
            CspParameters cspParameters = new CspParameters(providerType);
            cspParameters.Flags = CspProviderFlags.NoFlags;
            
            // Opens a verify-only context; a failure here throws before any import is attempted.
            CryptoProvider provider = Open(cspParameters);

            provider._publicKey = new SafeKeyHandle();
            // The blob is imported with no decrypting key and no flags. The resulting handle is
            // the key that VerifyHash uses.
            if (WinCryptoApiInvoke.CryptImportKey(provider._hCryptProv, publicKeyBlob, (uint)publicKeyBlob.Length, SafeKeyHandle.InvalidHandle, 0, ref provider._publicKey))
            {
                return provider;
            }


            provider.Dispose();
            throw new CryptoProviderException(string.Format("Cannot create crypto provider of type \"{0}\" because of \"{1}\"", cspParameters.ProviderType, CryptoProviderException.GetLastErrorText()));
        }

        private SafeProvHandle _hCryptProv;
        /// <summary>
        /// Null until LoadContainerKeys succeeds.
        /// </summary>
        private SafeKeyHandle _privateKey;
        private int _keyNumber;
        /// <summary>
        /// Set only by the blob overload of Open; VerifyHash throws while it is null.
        /// </summary>
        private SafeKeyHandle _publicKey;
        /// <summary>
        /// Hashes created on this context that have not yet been released; guarded by locking the
        /// list itself.
        /// </summary>
        private readonly List<CryptoProviderHash> _hashList = new List<CryptoProviderHash>();

        protected CryptoProvider(int providerType)
        {
            ProviderType = providerType;
        }

        public int ProviderType { get; private set; }

        public void LoadContainerKeys()
        {
            // The key is fetched once, and later calls return at once. On failure the half-made
            // handle is dropped, so the next call tries again.
            if (_privateKey == null)
            {
                _privateKey = new SafeKeyHandle();

                if (!WinCryptoApiInvoke.CryptGetUserKey(_hCryptProv, (uint)_keyNumber, ref _privateKey))
                {
                    _privateKey.Dispose();
                    _privateKey = null;
                    throw new CryptoProviderException(string.Format("Cannot get a private key for signature because of \"{0}\"", CryptoProviderException.GetLastErrorText()));
                }
            }
        }

        public CryptoProviderHash CreateHash(uint algId)
        {
            return CryptoProviderHash.CreateHash(this, algId);
        }

        public byte[] SignHash(CryptoProviderHash hash)
        {
            // Подписываем хэш
            byte[] signature = new byte[1024];
            uint signatureLength = 1024u;

            // The first call signs into a 1024-byte buffer and sets signatureLength to the real
            // size. The second call signs again into an array of exactly that size, so no trimming
            // is needed; for example, a reported length of 64 gives a 64-byte result. The key used
            // is the one _keyNumber names in the hash's context.
            if (!WinCryptoApiInvoke.CryptSignHash(hash.HashHandle, (uint)_keyNumber, null, 0, signature, ref signatureLength))
            {
                throw new CryptoProviderException(string.Format("Cannot sign hash because of \"{0}\"", CryptoProviderException.GetLastErrorText()));
            }

            // Вычитываем результат
            signature = new byte[signatureLength];
            if (!WinCryptoApiInvoke.CryptSignHash(hash.HashHandle, (uint)_keyNumber, null, 0, signature, ref signatureLength))
            {
                throw new CryptoProviderException(string.Format("Cannot sign hash because of \"{0}\"", CryptoProviderException.GetLastErrorText()));
            }
            return signature;
        }

        public bool VerifyHash(CryptoProviderHash hash, byte[] signature)
        {
            if (_publicKey == null)
            {
                throw new CryptoProviderException("Public key should be initialezed to verify signature");
            }
            // получаем подпись            
            if (!WinCryptoApiInvoke.CryptVerifySignature(hash.HashHandle, signature, (uint)signature.Length, _publicKey, null, 0))
            {
                // A bad signature is an ordinary negative result; any other error code means
                // verification could not run, and it is thrown.
                uint errorCode = WinCommon.GetLastError();

                if (errorCode != WinCrypto.NTE_BAD_SIGNATURE)
                {
                    throw new CryptoProviderException(string.Format("Cannot veryfy hash because of \"{0}\"", CryptoProviderException.GetLastErrorText()));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// The builder runs inside the lock, so creating a hash and recording it happen together,
        /// and Dispose's snapshot cannot catch a hash that is created but not yet recorded.
        /// </summary>
        internal CryptoProviderHash RegisterNewHash(uint algId, Func<SafeProvHandle, uint, CryptoProviderHash> hashBuilder)
        {
            CryptoProviderHash newHash;
            lock (_hashList)
            {
                newHash = hashBuilder(_hCryptProv, algId);
                _hashList.Add(newHash);
            }
            return newHash;
        }

        /// <summary>
        /// Removing a hash that is not in the list does nothing.
        /// </summary>
        internal void ReleaseHash(CryptoProviderHash provider)
        {
            lock (_hashList)
            {
                _hashList.Remove(provider);
            }
        }

        public void Dispose()
        {
            // The keys and hashes are destroyed before the context they were made on, which is
            // released last.
            if (_publicKey != null)
            {
                _publicKey.Dispose();
                _publicKey = null;
            }

            if (_privateKey != null)
            {
                _privateKey.Dispose();
                _privateKey = null;
            }

            CryptoProviderHash[] allHashes;
            lock (_hashList)
            {
                // Disposing from a copy lets the list change while the loop runs.
                allHashes = _hashList.ToArray();
            }

            foreach (CryptoProviderHash hash in allHashes)
            {
                hash.Dispose();
            }

            if (_hCryptProv != null)
            {
                _hCryptProv.Dispose();
                _hCryptProv = null;
            }
        }
    }
}
