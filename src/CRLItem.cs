using ZalroRio.WinAPI;
using System;
using System.Runtime.InteropServices;

namespace ZalroRio
{
    /// <summary>
    /// Информация о CRL
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("14C594EE-530E-4B77-8812-1EEE771F11D8")]
    [ComDefaultInterface(typeof(ICRLItem))]
    // ReSharper disable once InconsistentNaming
    public class CRLItem : ICRLItem
    {
        private readonly CRLInfo.CRLEntry _crlEntry;

        internal CRLItem(CRLInfo.CRLEntry crlEntry)
        {
            _crlEntry = crlEntry;
        }

        /// <summary>
        /// Возвращает серийный номер сертификата, который был отменен.
        /// </summary>
        public string CertSerialNumber
        {
            get
            {
                return _crlEntry.SerialNumber;
            }
        }

        /// <summary>
        /// Возвращает дату аннулирования сертификата.
        /// </summary>
        public string RevocationDate
        {
            get
            {
                // Formatted with the current culture, so the text depends on the caller's locale
                // and does not parse reliably elsewhere.
                return _crlEntry.RevocationDate.ToString(System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Возвращает код причины аннулирования сертификата.
        /// </summary>
        public int ReasonCode
        {
            get
            {
                // The reason code comes from CRLEntry.GetReasonCode without any mapping here.
                return _crlEntry.GetReasonCode();
            }
        }
    }
}
