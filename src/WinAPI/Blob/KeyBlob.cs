using System.Runtime.InteropServices;

namespace ZalroRio.WinAPI.Blob
{
    public interface KeyBlob
    {
    }

    public interface KeyParameters
    {
    }

    /// <summary>
    /// The BLOBHEADER of wincrypt.h that opens every key blob.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BLOBHEADER
    {
        public byte bType;
        public byte bVersion;
        public ushort reserved;
        public uint aiKeyAlg;
    }
}
