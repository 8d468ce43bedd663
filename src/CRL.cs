/*
 * Represents a certificate revocation list for COM clients. Import decodes Base64 text and Load
 * downloads raw bytes; both pass the bytes to CRLProvider.ExtractCRLInfo and then SetCrlInfo.
 * SetCrlInfo stores the parsed info and rebuilds the item collection, so the properties and
 * CRLItemList follow the latest load. Before any load the properties return empty strings and the
 * list is empty. IsValid checks a serial number against the loaded entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using ZalroRio.Helpers;
using ZalroRio.WinAPI;

namespace ZalroRio
{
    [Guid("22FBF8E1-9C30-424B-86FC-586582FA3B48")]
    [ComDefaultInterface(typeof(ICRL))]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("SystematicCOM.CRL")]
    [ComVisible(true)]
    public class CRL : ICRL
    {
        #region Fields

        private CRLInfo _crlInfo;

        /// <summary>
        /// Starts as an empty collection, so CRLItemList is not null before a list is loaded.
        /// </summary>
        private CRLItems _items = new CRLItems(new List<CRLItem>());

        #endregion

        #region Public Properties

        /// <summary>
        ///     Имя издателя
        /// </summary>
        public string IssuerName
        {
            get { return _crlInfo == null ? string.Empty : _crlInfo.Issuer; }
        }

        /// <summary>
        ///     Дата и время официального представления
        /// </summary>
        public string ValidFromDate
        {
            // Dates use the current culture, so their text depends on the machine's locale; the
            // serial number below uses the invariant culture instead.
            get { return _crlInfo?.ValidFromDate.ToString(CultureInfo.CurrentCulture) ?? string.Empty; }
        }

        /// <summary>
        ///     Дата и время следующего обновления
        /// </summary>
        public string ValidToDate
        {
            get { return _crlInfo?.ValidToDate.ToString(CultureInfo.CurrentCulture) ?? string.Empty; }
        }

        /// <summary>
        ///     Порядковый номер
        /// </summary>
        public string SerialNumber
        {
            get { return _crlInfo?.SerialNumber.ToString(CultureInfo.InvariantCulture) ?? string.Empty; }
        }

        /// <summary>
        ///     Cписок отозванных сертификатов
        /// </summary>
        public ICRLItems CRLItemList
        {
            get { return _items; }
        }

        #endregion

        #region Public methods

        /// <summary>
        ///     Загрузка списка отозванных сертификатов из строки в формате Base64
        /// </summary>
        public void Import(string base64Data)
        {
            // The header and footer markers are passed to the helper along with the text before
            // decoding; text that is still not valid Base64 makes Convert.FromBase64String throw
            // FormatException.
            base64Data = Helper.PrepareBase64DataString(base64Data, "-----BEGINX509CRL-----", "-----ENDX509CRL-----");

            var crl = Convert.FromBase64String(base64Data);

            SetCrlInfo(CRLProvider.ExtractCRLInfo(crl));
        }

        /// <summary>
        ///     Загрузка списка отозванных сертификатов из внешнего источника
        /// </summary>
        public void Load(string url, [Optional] object timeOutParam)
        {
            // The resulting value becomes the per-request timeout in milliseconds; 10000 is handed
            // to the helper as the fallback.
            var timeOut = Helper.GetOptional(timeOutParam, Convert.ToInt32, 10000);

            var webClient = new WebDownload(timeOut);
            var crl = webClient.DownloadData(new Uri(url));

            SetCrlInfo(CRLProvider.ExtractCRLInfo(crl));
        }

        /// <summary>
        ///     Проверка того, отозван ли сертификат (по серийному номеру)
        /// </summary>
        public bool IsValid(object obj)
        {
            // Accepts either a serial number string or a Certificate, whose serial number is used;
            // any other type throws.
            string serialNumber;
            if (obj is string)
                serialNumber = (string) obj;
            else if (obj is Certificate)
                serialNumber = ((Certificate) obj).SerialNumber;
            else
                throw new ZalroRioException("Unknown type of the parameter");

            if (_crlInfo != null)
            {
                if (_crlInfo.Entries != null)
                    foreach (var crlItem in _crlInfo.Entries)
                    {
                        // Serial numbers match case-insensitively, so "0a1b" and "0A1B" are
                        // treated as the same number.
                        if (string.Compare(crlItem.SerialNumber, serialNumber, StringComparison.InvariantCultureIgnoreCase) == 0)
                            return false;
                    }

                return true;
            }

            // With no list loaded the result is false, the same answer a revoked certificate gets.
            return false;
        }

        #endregion

        #region Private Methods

        private void SetCrlInfo(CRLInfo crlInfo)
        {
            _crlInfo = crlInfo;

            var crlItems = new List<CRLItem>();

            foreach (var entry in _crlInfo.Entries)
            {
                crlItems.Add(new CRLItem(entry));
            }

            // The collection is replaced rather than updated, so an ICRLItems reference obtained
            // before a reload keeps the old items.
            _items = new CRLItems(crlItems);
        }

        private class WebDownload : System.Net.WebClient
        {
            public WebDownload(int timeout)
            {
                Timeout = timeout;
            }

            private int Timeout { get; set; }

            /// <summary>
            /// Applies the stored timeout to each request the client creates, since WebClient
            /// exposes no timeout of its own.
            /// </summary>
            protected override System.Net.WebRequest GetWebRequest(Uri address)
            {
                var request = base.GetWebRequest(address);
                request.Timeout = Timeout;
                return request;
            }
        }

        #endregion
    }
}
