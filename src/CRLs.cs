/*
 * Exposes a list of CRL objects to COM by count and zero-based index. The list is held, not
 * copied, so later additions or removals by its owner show here. An index out of range throws.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZalroRio
{
    /// <summary>
    /// Read-only COM view over the CRLs of a SignedData.
    /// </summary>
    [ComVisible(true)]
    [Guid("BA19D224-C9A6-4AD1-9C41-E4F92F0C90D4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(ICRLs))]
    public class CRLs : ICRLs
    {
        private readonly List<CRL> _items;

        public CRLs(List<CRL> items)
        {
            _items = items;
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public ICRL Item(int index)
        {
            return _items[index];
        }
    }
}
