/*
 * Reads files from the Data folder next to the test assembly and imports certificates from them
 * into the component's Certificate type.
 */
using System.IO;

namespace ZalroRio.Tests
{
    internal static class TestData
    {
        public static string Read(string name)
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(TestData).Assembly.Location), "Data", name));
        }

        public static Certificate Import(string name)
        {
            var certificate = new Certificate();
            certificate.Import(Read(name));
            return certificate;
        }
    }
}
