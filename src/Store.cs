using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace ZalroRio
{
    /// <summary>
    /// A certificate store opened by location, name and open mode, the numbers of the framework's
    /// StoreLocation and OpenFlags.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SystematicCOM.Store")]
    [Guid("4F090721-B99A-4E71-90D0-476C8FBFA987")]
    [ComDefaultInterface(typeof(IStore))]
    public class Store : IStore
    {
        public Store()
        {
            Certificates = new Certificates();
        }

        public void Open(int storeLocation, string storeName, int openMode)
        {
            var store = new X509Store(storeName, (StoreLocation)storeLocation);
            store.Open((OpenFlags)openMode);
            Certificates = new Certificates(store.Certificates);
        }

        public Certificates Certificates { get; private set; }
    }
}
