using ZalroRio.Helpers;
using ZalroRio.WinAPI;
using System;
using System.Runtime.InteropServices;

namespace ZalroRio
{
    /// <summary>
    /// Считыватель ключевого носителя
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("TaldeRex.CardReader")]
    [Guid("95F7522C-DCB6-4CCD-9962-0F02B7CEBD37")]
    [ComDefaultInterface(typeof(ICardReader))]
    // ReSharper disable once InconsistentNaming
    public class CardReader : ICardReader
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public CardReader()
        {
            // Reader name used when none has been set.
            CardReaderName = "Athena ASEDrive IIIe USB 0";
        }

        /// <summary>
        /// Отобразить список считывателей карт
        /// </summary>
        /// <returns>Список разделенный точкой с запятой</returns>
        public string GetCardReaders()
        {
            // Reader names are joined with ';', so a name that contains ';' cannot be split apart
            // reliably.
            return string.Join(";", SCardProvider.ListReaders());
        }

        /// <summary>
        /// Установить имя считывателя
        /// </summary>
        /// <param name="cardReaderName"></param>
        /// <returns></returns>
        public int SetCardReaderName(string cardReaderName)
        {
            // The name is stored even when no card is present. Returns 0 if a card is inside,
            // otherwise 1.
            CardReaderName = cardReaderName;
            if (IsCardInside(cardReaderName) != 0)
                return 1;

            return 0;
        }

        /// <summary>
        /// Карта вставлена в считыватель
        /// </summary>
        public int IsCardInside(object cardReaderNameParam)
        {
            // A missing optional argument falls back to the stored reader name. Note the inverted
            // convention: 0 means a card is present.
            string name = Helper.GetOptional(cardReaderNameParam, Convert.ToString, CardReaderName);

            if (SCardProvider.IsCardInside(name))
                return 0;

            return 1;
        }

        private string CardReaderName { get; set; }
    }
}
