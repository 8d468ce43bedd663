/*
 * Runs one sequence over the Certificates collection. Two certificates are added, found by subject
 * name and by thumbprint, one is removed and a third is added, with counts and positions checked
 * after each step.
 */
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace ZalroRio.Tests
{
    public class CertificatesTests
    {
        [Fact]
        public void AddFindItemAndRemove()
        {
            var user = TestData.Import("user.pem");
            var other = TestData.Import("other.pem");
            var certificates = new Certificates();
            certificates.Add(user);
            certificates.Add(other);

            Assert.Equal(2, certificates.Count);
            // Item returns the very object that was added, not a copy, and keeps insertion order.
            Assert.Same(other, certificates.Item(1));
            // The find type goes in as the int value of X509FindType, and the third argument may
            // be null or Missing.Value.
            var bySubject = certificates.Find((int)X509FindType.FindBySubjectName, "ZalroRio Other", null);
            Assert.Equal(1, bySubject.Count);
            Assert.Equal(other.Thumbprint, bySubject.Item(0).Thumbprint);
            var byThumbprint = certificates.Find((int)X509FindType.FindByThumbprint, user.Thumbprint, System.Reflection.Missing.Value);
            Assert.Equal(user.SerialNumber, byThumbprint.Item(0).SerialNumber);

            // After Remove, the remaining item moves down to index 0, and the next Add lands at
            // index 1.
            certificates.Remove(user);
            Assert.Equal(1, certificates.Count);
            Assert.Equal(other.Thumbprint, certificates.Item(0).Thumbprint);
            var ca = TestData.Import("ca.pem");
            certificates.Add(ca);
            Assert.Equal(ca.Thumbprint, certificates.Item(1).Thumbprint);
        }
    }
}
