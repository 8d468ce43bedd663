/*
 * Describes the memory layout of a public key blob for marshaling: a BLOBHEADER followed directly
 * by algorithm-specific parameters of type T. Sequential layout keeps that field order in memory.
 */
using System.Runtime.InteropServices;

namespace ZalroRio.WinAPI.Blob
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct PubKeyBlob<T> : KeyBlob
        where T : KeyParameters
    {
        private BLOBHEADER header;
        private T parameters;

        public BLOBHEADER Header
        {
            get { return header; }
            set { header = value; }
        }

        public T Params
        {
            get { return parameters; }
            set { parameters = value; }
        }
    }
}
