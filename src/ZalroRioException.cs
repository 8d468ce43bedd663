using System;
using System.Security;
using System.Runtime.Serialization;

namespace ZalroRio
{
    /// <summary>
    /// Класс ошибки
    /// </summary>
    public class ZalroRioException : Exception
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ZalroRioException()
        {

        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="message">
        /// Сообщение с описанием ошибки
        /// </param>
        public ZalroRioException(string message)
            : base(message)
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
        protected ZalroRioException(SerializationInfo info, StreamingContext context)
            : base(info,context)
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
        public ZalroRioException(string message, Exception innerException)
            : base(message, innerException)
        { 
        
        }
    }
}
