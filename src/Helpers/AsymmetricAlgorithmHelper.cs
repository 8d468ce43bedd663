using ZalroRio.Algorithms;
using System.Security.Cryptography;

namespace ZalroRio.Helpers
{
    /// <summary>
    /// Помощник расширений для асимметричных алгоритмов 
    /// </summary>
    static class AsymmetricAlgorithmHelper
    {
        /// <summary>
        /// Является ли алгоритм алгоритмом ГОСТ 34.10-2001
        /// </summary>
        /// <param name="asymmetricAlgorithm"></param>
        /// <returns></returns>
        public static bool IsKnownGost3410(this AsymmetricAlgorithm asymmetricAlgorithm)
        {
            // Matches only on the simple type name, not the full name or the inheritance chain. A
            // subclass does not match, while an unrelated type with the same name does.
            return asymmetricAlgorithm.GetType().Name == typeof(Gost3410).Name;
        }

        /// <summary>
        /// Является ли алгоритм алгоритмом ГОСТ 34.10-2012 (256)
        /// </summary>
        /// <param name="asymmetricAlgorithm"></param>
        /// <returns></returns>
        public static bool IsKnownGost3410_2012_256(this AsymmetricAlgorithm asymmetricAlgorithm)
        {
            // Compares simple type names only, the same as IsKnownGost3410.
            return asymmetricAlgorithm.GetType().Name == typeof(Gost3410_2012_256).Name;
        }

        /// <summary>
        /// Является ли алгоритм алгоритмом ГОСТ 34.10-2012 (512)
        /// </summary>
        /// <param name="asymmetricAlgorithm"></param>
        /// <returns></returns>
        public static bool IsKnownGost3410_2012_512(this AsymmetricAlgorithm asymmetricAlgorithm)
        {
            // Compares simple type names only, the same as IsKnownGost3410.
            return asymmetricAlgorithm.GetType().Name == typeof(Gost3410_2012_512).Name;
        }
    }
}
