/*
 * Owns one CryptoAPI hash handle created inside a CryptoProvider. CreateHash has the provider
 * register a new instance built by HashBuilder, then records the provider so Dispose can hand the
 * instance back through ReleaseHash. Data goes in with HashData, which may be called repeatedly,
 * and GetHash reads the finished digest. SetHashValue writes a digest into the handle directly.
 */
using ZalroRio.WinAPI.Handles;
using System;

namespace ZalroRio.WinAPI
{
    /// <summary>
    /// Обертка Hash для CryptoProvider
    /// </summary>
    public class CryptoProviderHash : IDisposable
    {
        private CryptoProvider _cryptoProvider;
        private SafeHashHandle _hashHandle;

        /// <summary>
        /// Создать Hash
        /// </summary>
        /// <param name="cryptoProvider"></param>
        /// <param name="algId"></param>
        /// <returns></returns>
        public static CryptoProviderHash CreateHash(CryptoProvider cryptoProvider, uint algId)
        {
            // The provider supplies its handle to HashBuilder; _cryptoProvider is set only after
            // that returns, so a failed build never calls ReleaseHash.
            var res = cryptoProvider.RegisterNewHash(algId, HashBuilder);
            res._cryptoProvider = cryptoProvider;
            return res;
        }

        private static CryptoProviderHash HashBuilder(SafeProvHandle provHandle, uint algId)
        {
            var res = new CryptoProviderHash(algId);
            res._hashHandle = new SafeHashHandle();
            // No key handle and zero flags, so this is a plain digest, not a keyed one.
            if (!WinCryptoApiInvoke.CryptCreateHash(provHandle, res.AlgId, SafeKeyHandle.InvalidHandle,
                                                    0, ref res._hashHandle))
            {
                res.Dispose();
                throw new CryptoProviderException(string.Format(
                    "Cannot create crypto hash provider  because of \"{0}\"",
                                                                CryptoProviderException.GetLastErrorText()));
            }

            return res;
        }

        private CryptoProviderHash(uint algId)
        {
            AlgId = algId;
        }

        /// <summary>
        /// Algorithm id given at creation, passed to CryptCreateHash.
        /// </summary>
        internal uint AlgId { get; private set; }

        internal SafeHashHandle HashHandle
        {
            get { return _hashHandle; }
        }

        /// <summary>
        /// Захешировать данные
        /// </summary>
        /// <param name="data"></param>
        public void HashData(byte[] data)
        {
            // A null array throws NullReferenceException here before any native call.
            HashData(data, 0, (uint) data.Length);
        }

        /// <summary>
        /// Захешировать данные
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <param name="length"></param>
        public void HashData(byte[] data, uint startIndex, uint length)
        {
            // CryptHashData reads from the start of the array it is given, and its last argument is
            // flags, so the block is copied out first.
            var block = new byte[length];
            // Array.Copy throws when startIndex plus length runs past the end of data, so the
            // native call never sees an out-of-range block; for example, startIndex 10 and length
            // 5 hash bytes 10 to 14.
            Array.Copy(data, startIndex, block, 0, length);
            if (!WinCryptoApiInvoke.CryptHashData(_hashHandle, block, length, 0))
            {
                throw new CryptoProviderException(string.Format("Cannot get hash value because of \"{0}\"",
                                                                CryptoProviderException.GetLastErrorText()));
            }
        }

        /// <summary>
        /// Получить результат хеширования
        /// </summary>
        /// <returns></returns>
        public byte[] GetHash()
        {
            // The first call asks for the digest size, which CryptoAPI returns as a four-byte
            // DWORD.
            var res = new byte[4];
            var length = (uint)res.Length;
            if (!WinCryptoApiInvoke.CryptGetHashParam(_hashHandle,
                                                      WinCryptoApiInvoke.CryptGetHashParamParam.HashSize,
                                                      res, ref length, 0))
            {
                throw new CryptoProviderException(string.Format("Cannot get hash size  because of \"{0}\"",
                                                                CryptoProviderException.GetLastErrorText()));
            }

            // BitConverter reads it in machine byte order; a 512-bit digest reports 64, so a
            // 64-byte buffer is allocated for the value.
            res = new byte[BitConverter.ToUInt32(res, 0)];
            length = (uint)res.Length;
            // CryptoAPI finalises the hash on this read, so later HashData calls on the same
            // handle fail.
            if (!WinCryptoApiInvoke.CryptGetHashParam(_hashHandle,
                                                      WinCryptoApiInvoke.CryptGetHashParamParam.HashVal,
                                                      res, ref length, 0))
            {
                throw new CryptoProviderException(string.Format("Cannot get hash value because of \"{0}\"",
                                                                CryptoProviderException.GetLastErrorText()));
            }

            return res;
        }

        /// <summary>
        /// Установить результат хеширования
        /// </summary>
        /// <param name="buffer"></param>
        public void SetHashValue(byte[] buffer)
        {
            // CryptSetHashParam takes no length, so buffer has to hold the whole digest for the
            // handle's algorithm.
            if (!WinCryptoApiInvoke.CryptSetHashParam(_hashHandle,
                                                      WinCryptoApiInvoke.CryptGetHashParamParam.HashVal,
                                                      buffer, 0))
            {
                throw new CryptoProviderException(string.Format("Cannot set the hash value because of \"{0}\"",
                                                                CryptoProviderException.GetLastErrorText()));
            }
        }

        /// <summary>
        /// Захешировать с полученим результата
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public byte[] CalculateHash(byte[] data)
        {
            // Only valid once per instance, because GetHash finishes the handle.
            HashData(data);
            return GetHash();
        }

        /// <summary>
        /// Сбросить ресурсы
        /// </summary>
        public void Dispose()
        {
            // The native handle is released before the provider is told, and the null check lets a
            // second Dispose skip it.
            if (_hashHandle != null)
            {
                _hashHandle.Dispose();
                _hashHandle = null;
            }
            var cryptoProvider = _cryptoProvider;
            if (cryptoProvider != null)
                cryptoProvider.ReleaseHash(this);
        }
    }
}
