/*
 * Copies an X509ExtensionCollection once, at construction, into a COM-visible list of Extension
 * wrappers. Count and Item then read that fixed list, so later changes to the source collection
 * are not seen.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ZalroRio
{
    [ComVisible(true)]
    [Guid("34452DF7-F1BB-4084-BB35-4279E7273FDA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IExtensions))]
    public class Extensions : IExtensions
    {
        public Extensions(X509ExtensionCollection extensions)
        {
            foreach (X509Extension extension in extensions)
            {
                _items.Add(new Extension(extension));
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this list exists when the
        /// constructor fills it.
        /// </summary>
        private readonly List<Extension> _items = new List<Extension>();

        #region Implementation of IExtensions

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// index is zero-based; a value outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public IExtension Item(int index)
        {
            return _items[index];
        }

        #endregion
    }
}
