using System;
using System.Runtime.Serialization;

namespace ZalroRio.WinAPI
{
    /// <summary>
    /// Ошибка работы с API общих функций для работы с картами 
    /// </summary>
    public class SCardAPIException : ZalroRioException
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public SCardAPIException()
            : base()
        {

        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="message">
        /// Сообщение с описанием ошибки
        /// </param>
        public SCardAPIException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="message">
        /// Сообщение с описанием ошибки
        /// </param>
        /// <param name="innerException">
        /// Внутреннее исключение
        /// </param>
        public SCardAPIException(string message , Exception innerException)
            : base(message , innerException)
        {

        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="info">
        /// Информация для десериализации
        /// </param>
        /// <param name="context">
        /// Контекст
        /// </param>
        protected SCardAPIException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }
}
