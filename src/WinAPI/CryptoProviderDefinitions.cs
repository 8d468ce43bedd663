/*
 * Named provider type numbers of the kind CryptoProvider.Open takes.
 */
namespace ZalroRio.WinAPI
{
    public class CryptoProviderDefinitions
    {
        public const int InfotecsCSP = 2;
        public const int CryptoProCSP = 75; // Gost2001
        public const int InfotecsGOST2012_1024CSP = 78;
        public const int InfotecsGOST2012_512CSP = 77; // 0x4d
    }
}
