/*
 * Holds an algorithm OID, a key length and a display name for COM clients. Setting Oid also
 * rewrites AlgorithmName from the framework's OID table, so the name follows the last OID set
 * unless AlgorithmName is assigned afterwards.
 */
using System;
using System.Security.Cryptography;

namespace ZalroRio
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("4455E4AD-ADDC-4A16-AE34-1CEB86715F2C")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(ISymmetricAlgorithmIdentifier))]
    [System.Runtime.InteropServices.ProgId("SystematicCOM.AlgorithmIdentifier")]
    public class SymmetricAlgorithmIdentifier : ISymmetricAlgorithmIdentifier
    {
        private string _oid;

        #region Implementation of ISymmetricAlgorithmIdentifier

        public string Oid
        {
            get { return _oid; }
            set
            {
                _oid = value;
                if (!string.IsNullOrEmpty(Oid))
                {
                    // FriendlyName comes from the framework's lookup and can be null for an OID it
                    // does not know.
                    AlgorithmName = new Oid(Oid).FriendlyName;
                }
                else
                {
                    // Null and empty OIDs both give an empty name.
                    AlgorithmName = string.Empty;
                }
            }
        }

        /// <summary>
        /// В битах
        /// </summary>
        public int KeyLength { get; set; }

        public string AlgorithmName { get; set; }

        #endregion
    }
}
