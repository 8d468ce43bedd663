using ZalroRio.Algorithms;
using ZalroRio.CryptoPro;
using ZalroRio.XmlSignature;
using System;
using System.Collections;
using System.Security.Cryptography;

namespace ZalroRio.Helpers
{
    /// <summary>
    /// Методы для работы со стандартными методами .Net для работы с контейнерами CryptoConfig
    /// </summary>
    public static class CryptoConfigHelper
    {
        /// <summary>
        /// Добавить типы для алгоритмов криптографии ГОСТ
        /// </summary>
        public static void AddGostAlg()
        {
            // Maps XML-DSig algorithm URIs to these types in CryptoConfig's private name table, so
            // CryptoConfig.CreateFromName and HashAlgorithm.Create resolve them. Later calls
            // overwrite existing entries.
            Add(XmlDsigConstants.XmlDsigDigestGost3411Urn,
                typeof(Algorithms.Gost3411));
            Add(XmlDsigConstants.XmlDsigDigestGost3411Url,
                typeof(Algorithms.Gost3411));
            Add(XmlDsigConstants.XmlDsigDigestGost3411_2012_256Urn,
                typeof(Algorithms.Gost3411_2012_256));
            Add(XmlDsigConstants.XmlDsigDigestGost3411_2012_512Urn,
                typeof(Algorithms.Gost3411_2012_512));
            // Both the cpxmlsec URN and the xmldsig-more URI map to the same description type, so
            // signatures that use either identifier resolve.
            Add(XmlDsigConstants.XmlDsigSigGost3410Urn,
                typeof(Gost3410SignatureDescription));
            Add(XmlDsigConstants.XmlDsigSigGost3410Url,
                typeof(Gost3410SignatureDescription));
            Add(XmlDsigConstants.XmlDsigSigGost3410_2012_256Urn,
                typeof(Gost3410_2012_256SignatureDescription));
            Add(XmlDsigConstants.XmlDsigSigGost3410_2012_512Urn,
                typeof(Gost3410_2012_512SignatureDescription));

            // OIDs are registered under both the short names and the full type names, so a lookup
            // by either form finds the OID. Existing OID entries are left as they are.
            AddOid("GOST3411", "1.2.643.2.2.9");
            AddOid("GOST3411_2012_256", "1.2.643.7.1.1.2.2");
            AddOid("GOST3411_2012_512", "1.2.643.7.1.1.2.3");
            AddOid(typeof(Algorithms.Gost3411).ToString(), "1.2.643.2.2.9");
            AddOid(typeof(Algorithms.Gost3411_2012_256).ToString(), "1.2.643.7.1.1.2.2");
            AddOid(typeof(Algorithms.Gost3411_2012_512).ToString(), "1.2.643.7.1.1.2.3");
        }

        /// <summary>
        /// Получить тип по ключу
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static Type GetTypeByKey(string key)
        {
            // Reads CryptoConfig's non-public static DefaultNameHT property by reflection, or Mono's
            // table of added algorithms.
            IDictionary defaultNameHT = GetTable("DefaultNameHT", "algorithms");

            if (defaultNameHT.Contains(key))
                return defaultNameHT[key] as Type;

            // Mono keeps its built-in entries by type name elsewhere until one is first created.
            object algorithm = Helper.IsMono ? CryptoConfig.CreateFromName(key) : null;
            // Returns null when the key is not registered.
            return algorithm == null ? null : algorithm.GetType();
        }

        /// <summary>
        /// Добавить или перезаписать элемент
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private static void Add(string key, Type value)
        {
            IDictionary defaultNameHT = GetTable("DefaultNameHT", "algorithms");
            // Adds a new entry or replaces the type already stored under the key.
            if (!defaultNameHT.Contains(key))
            {
                defaultNameHT.Add(key, value);
                return;
            }

            defaultNameHT[key] = value;
        }

        /// <summary>
        /// Добавить уникальный элемент
        /// </summary>
        /// <param name="key"></param>
        /// <param name="oid"></param>
        private static void AddOid(string key, string oid)
        {
            IDictionary defaultOidHT = GetTable("DefaultOidHT", "oids");
            // Unlike Add, this never overwrites: an OID already registered under the key is kept.
            if (defaultOidHT.Contains(key))
                return;
            defaultOidHT.Add(key, oid);
        }

        /// <summary>
        /// .NET Framework's table behind the property, or on Mono the private static field that
        /// CryptoConfig fills on its first lookup.
        /// </summary>
        private static IDictionary GetTable(string frameworkProperty, string monoField)
        {
            if (!Helper.IsMono)
                return (IDictionary)ReflectionHelper.GetPrivateStaticPropertyValue<CryptoConfig>(frameworkProperty);

            CryptoConfig.MapNameToOID("SHA1");
            return (IDictionary)ReflectionHelper.GetPrivateStaticFieldValue<CryptoConfig>(monoField);
        }
    }
}
