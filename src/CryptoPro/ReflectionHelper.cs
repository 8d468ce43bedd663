using System;
using System.Reflection;

namespace ZalroRio.CryptoPro
{
    /// <summary>
    /// Методы для работы с рефлексией
    /// </summary>
    class ReflectionHelper
    {
        /// <summary>
        /// Вызов закрытого метода
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <param name="name"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static object CallPrivateMethod<T>(T target, string name, params object[] p)
        {
            // Looks up the method on the static type T, not the runtime type. If the method is not
            // found, Invoke is called on null and throws.
            var method = typeof(T).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            return method.Invoke(target, p);
        }

        /// <summary>
        /// Вызов закрытого метода
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <param name="name"></param>
        /// <param name="types"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static object CallPrivateMethod<T>(T target, string name, Type[] types, params object[] p)
        {
            // Explicit parameter types select among overloads with the same name.
            MethodInfo method = typeof(T).GetMethod(
                name,
                BindingFlags.Instance | BindingFlags.NonPublic,
                null,
                types,
                null
            );

            return method.Invoke(target, p);
        }

        /// <summary>
        /// Вызов закрытого статического метода
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static object CallPrivateStaticMethod<T>(string name, params object[] p)
        {
            var method = typeof(T).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic);
            return method.Invoke(null, p);
        }

        /// <summary>
        /// Получить значение закрытого поля
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static object GetPrivateFieldValue<T>(T target, string name)
        {
            // Returns the field as it is declared on T. Fields of derived types are not seen.
            var field = typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            return field.GetValue(target);
        }

        /// <summary>
        /// Получить значение закрытого статического поля
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public static object GetPrivateStaticFieldValue<T>(string name)
        {
            var field = typeof(T).GetField(name, BindingFlags.Static | BindingFlags.NonPublic);
            return field.GetValue(null);
        }

        /// <summary>
        /// Получить объект свойства по имени
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static object GetPrivateProperty<T>(T target, string name)
        {
            return typeof(T).GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target, new object[] { });
        }

        /// <summary>
        /// Получить значение статического свойства
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public static object GetPrivateStaticPropertyValue<T>(string name)
        {
            // Used by CryptoConfigHelper to reach CryptoConfig's internal algorithm tables.
            return typeof(T).GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic)
                .GetValue(null, new object[] { });
        }

        /// <summary>
        /// Установить значения закрытых полей объекта
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void SetPrivateField<T>(T target, string name, object value)
        {
            var field = typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            field.SetValue(target, value);
        }
    }
}
