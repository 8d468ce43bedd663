/* Stand-in for Windows' crypt32.dll with the calls ZalroRio's CRLProvider makes: CryptQueryObject
   for a DER CRL in a blob, CertFreeCRLContext and CertNameToStrW (CERT_X500_NAME_STR). OpenSSL
   parses the CRL; the results are laid out as wincrypt.h's CRL_CONTEXT, CRL_INFO, CRL_ENTRY and
   CERT_EXTENSION, serial numbers least significant byte first, times as FILETIME. */
#include <stdlib.h>
#include <string.h>
#include <openssl/x509.h>
#include <openssl/x509v3.h>
#include "winapi.h"

#define CERT_QUERY_OBJECT_BLOB 2
#define CERT_QUERY_CONTENT_FLAG_CRL 8
#define E_INVALIDARG 0x80070057u
#define CRYPT_E_NO_MATCH 0x80091009u

typedef struct { DWORD dwLowDateTime, dwHighDateTime; } FILETIME;
typedef struct { char *pszObjId; CRYPTOAPI_BLOB Parameters; } CRYPT_ALGORITHM_IDENTIFIER;
typedef struct { char *pszObjId; BOOL fCritical; CRYPTOAPI_BLOB Value; } CERT_EXTENSION;
typedef struct { CRYPTOAPI_BLOB SerialNumber; FILETIME RevocationDate; DWORD cExtension; CERT_EXTENSION *rgExtension; } CRL_ENTRY;
typedef struct {
    DWORD dwVersion; CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm; CRYPTOAPI_BLOB Issuer;
    FILETIME ThisUpdate, NextUpdate; DWORD cCRLEntry; CRL_ENTRY *rgCRLEntry; DWORD cExtension; CERT_EXTENSION *rgExtension;
} CRL_INFO;
typedef struct { DWORD dwCertEncodingType; uint8_t *pbCrlEncoded; DWORD cbCrlEncoded; CRL_INFO *pCrlInfo; void *hCertStore; } CRL_CONTEXT;

/* Every allocation of one context is kept in a list, so that CertFreeCRLContext frees them all. */
typedef struct { CRL_CONTEXT context; CRL_INFO info; void **blocks; size_t count; } CRL_HOLDER;

static void *keep(CRL_HOLDER *holder, void *block)
{
    holder->blocks = realloc(holder->blocks, (holder->count + 1) * sizeof(void *));
    holder->blocks[holder->count++] = block;
    return block;
}

static char *oid_text(CRL_HOLDER *holder, const ASN1_OBJECT *object)
{
    char *text = keep(holder, malloc(128));
    OBJ_obj2txt(text, 128, object, 1);
    return text;
}

static FILETIME to_filetime(const ASN1_TIME *time)
{
    FILETIME result = { 0, 0 };
    struct tm tm;
    if (time != NULL && ASN1_TIME_to_tm(time, &tm)) {
        uint64_t ticks = ((uint64_t)timegm(&tm) + 11644473600ull) * 10000000ull;
        result.dwLowDateTime = (DWORD)ticks;
        result.dwHighDateTime = (DWORD)(ticks >> 32);
    }
    return result;
}

static DWORD extensions(CRL_HOLDER *holder, const STACK_OF(X509_EXTENSION) *list, CERT_EXTENSION **out)
{
    int count = sk_X509_EXTENSION_num(list);
    *out = keep(holder, calloc(count > 0 ? count : 1, sizeof(CERT_EXTENSION)));
    for (int i = 0; i < count; i++) {
        X509_EXTENSION *extension = sk_X509_EXTENSION_value(list, i);
        ASN1_OCTET_STRING *data = X509_EXTENSION_get_data(extension);
        (*out)[i].pszObjId = oid_text(holder, X509_EXTENSION_get_object(extension));
        (*out)[i].fCritical = X509_EXTENSION_get_critical(extension);
        (*out)[i].Value.cbData = ASN1_STRING_length(data);
        (*out)[i].Value.pbData = keep(holder, malloc(ASN1_STRING_length(data) + 1));
        memcpy((*out)[i].Value.pbData, ASN1_STRING_get0_data(data), ASN1_STRING_length(data));
    }
    return count > 0 ? count : 0;
}

BOOL CryptQueryObject(DWORD dwObjectType, const void *pvObject, DWORD dwExpectedContentTypeFlags,
    DWORD dwExpectedFormatTypeFlags, DWORD dwFlags, DWORD *pdwMsgAndCertEncodingType, DWORD *pdwContentType,
    DWORD *pdwFormatType, void **phCertStore, void **phMsg, const void **ppvContext)
{
    const CRYPTOAPI_BLOB *blob = pvObject;
    if (dwObjectType != CERT_QUERY_OBJECT_BLOB || blob == NULL || ppvContext == NULL) {
        SetLastError(E_INVALIDARG);
        return 0;
    }
    const unsigned char *der = blob->pbData;
    X509_CRL *crl = (dwExpectedContentTypeFlags & CERT_QUERY_CONTENT_FLAG_CRL) ? d2i_X509_CRL(NULL, &der, blob->cbData) : NULL;
    if (crl == NULL) {
        SetLastError(CRYPT_E_NO_MATCH);
        return 0;
    }

    CRL_HOLDER *holder = calloc(1, sizeof(CRL_HOLDER));
    CRL_INFO *info = &holder->info;
    holder->context.dwCertEncodingType = 1;
    holder->context.pbCrlEncoded = keep(holder, malloc(blob->cbData));
    memcpy(holder->context.pbCrlEncoded, blob->pbData, blob->cbData);
    holder->context.cbCrlEncoded = blob->cbData;
    holder->context.pCrlInfo = info;

    info->dwVersion = (DWORD)X509_CRL_get_version(crl);
    const X509_ALGOR *algorithm;
    X509_CRL_get0_signature(crl, NULL, &algorithm);
    info->SignatureAlgorithm.pszObjId = oid_text(holder, algorithm->algorithm);
    unsigned char *issuer = NULL;
    info->Issuer.cbData = i2d_X509_NAME(X509_CRL_get_issuer(crl), &issuer);
    info->Issuer.pbData = keep(holder, issuer);
    info->ThisUpdate = to_filetime(X509_CRL_get0_lastUpdate(crl));
    info->NextUpdate = to_filetime(X509_CRL_get0_nextUpdate(crl));
    info->cExtension = extensions(holder, X509_CRL_get0_extensions(crl), &info->rgExtension);

    STACK_OF(X509_REVOKED) *revoked = X509_CRL_get_REVOKED(crl);
    int count = sk_X509_REVOKED_num(revoked);
    info->rgCRLEntry = keep(holder, calloc(count > 0 ? count : 1, sizeof(CRL_ENTRY)));
    info->cCRLEntry = count > 0 ? count : 0;
    for (int i = 0; i < count; i++) {
        X509_REVOKED *item = sk_X509_REVOKED_value(revoked, i);
        CRL_ENTRY *entry = &info->rgCRLEntry[i];
        /* The content octets of the DER INTEGER, as Windows keeps them, then reversed. */
        unsigned char *der = NULL;
        int total = i2d_ASN1_INTEGER(X509_REVOKED_get0_serialNumber(item), &der);
        int header = (der[1] & 0x80) ? 2 + (der[1] & 0x7F) : 2, length = total - header;
        unsigned char *serial = keep(holder, malloc(length));
        memcpy(serial, der + header, length);
        OPENSSL_free(der);
        for (int j = 0; j < length / 2; j++) {
            unsigned char swap = serial[j];
            serial[j] = serial[length - 1 - j];
            serial[length - 1 - j] = swap;
        }
        entry->SerialNumber.cbData = length;
        entry->SerialNumber.pbData = serial;
        entry->RevocationDate = to_filetime(X509_REVOKED_get0_revocationDate(item));
        entry->cExtension = extensions(holder, X509_REVOKED_get0_extensions(item), &entry->rgExtension);
    }
    X509_CRL_free(crl);

    if (pdwMsgAndCertEncodingType) *pdwMsgAndCertEncodingType = 1;
    if (pdwContentType) *pdwContentType = 3; /* CERT_QUERY_CONTENT_CRL */
    if (pdwFormatType) *pdwFormatType = 1;   /* CERT_QUERY_FORMAT_BINARY */
    if (phCertStore) *phCertStore = NULL;
    if (phMsg) *phMsg = NULL;
    *ppvContext = &holder->context;
    return 1;
}

BOOL CertFreeCRLContext(const void *pCrlContext)
{
    CRL_HOLDER *holder = (CRL_HOLDER *)pCrlContext;
    if (holder != NULL) {
        for (size_t i = 0; i < holder->count; i++)
            free(holder->blocks[i]);
        free(holder->blocks);
        free(holder);
    }
    return 1;
}

/* The attribute names of CERT_X500_NAME_STR; any other attribute is written as OID.<dotted>. */
static const char *x500_key(const ASN1_OBJECT *object, char *buffer, size_t size)
{
    static const struct { int nid; const char *key; } keys[] = {
        { NID_commonName, "CN" }, { NID_organizationName, "O" }, { NID_organizationalUnitName, "OU" },
        { NID_countryName, "C" }, { NID_localityName, "L" }, { NID_stateOrProvinceName, "S" },
        { NID_streetAddress, "STREET" }, { NID_pkcs9_emailAddress, "E" }, { NID_title, "T" },
        { NID_givenName, "G" }, { NID_surname, "SN" }, { NID_initials, "I" },
        { NID_domainComponent, "DC" }, { NID_serialNumber, "SERIALNUMBER" },
    };
    for (size_t i = 0; i < sizeof(keys) / sizeof(keys[0]); i++)
        if (OBJ_obj2nid(object) == keys[i].nid)
            return keys[i].key;
    strcpy(buffer, "OID.");
    OBJ_obj2txt(buffer + 4, (int)size - 4, object, 1);
    return buffer;
}

static void append(char **text, size_t *length, const char *part, size_t size)
{
    *text = realloc(*text, *length + size + 1);
    memcpy(*text + *length, part, size);
    *length += size;
    (*text)[*length] = 0;
}

/* RDNs in the order they are encoded, ", " between them and " + " within one; a value with a
   special character is quoted, its quotes doubled. */
static char *x500_string(X509_NAME *name)
{
    char *text = calloc(1, 1), key[128];
    size_t length = 0;
    for (int i = 0; i < X509_NAME_entry_count(name); i++) {
        X509_NAME_ENTRY *entry = X509_NAME_get_entry(name, i);
        if (i > 0 && X509_NAME_ENTRY_set(entry) == X509_NAME_ENTRY_set(X509_NAME_get_entry(name, i - 1)))
            append(&text, &length, " + ", 3);
        else if (i > 0)
            append(&text, &length, ", ", 2);
        const char *k = x500_key(X509_NAME_ENTRY_get_object(entry), key, sizeof(key));
        append(&text, &length, k, strlen(k));
        append(&text, &length, "=", 1);
        unsigned char *value = NULL;
        int size = ASN1_STRING_to_UTF8(&value, X509_NAME_ENTRY_get_data(entry));
        int quote = size > 0 && (strpbrk((char *)value, ",+=\"\n<>#;") != NULL || value[0] == ' ' || value[size - 1] == ' ');
        if (quote)
            append(&text, &length, "\"", 1);
        for (int j = 0; j < size; j++)
            append(&text, &length, value[j] == '"' ? "\"\"" : (char *)value + j, value[j] == '"' ? 2 : 1);
        if (quote)
            append(&text, &length, "\"", 1);
        OPENSSL_free(value);
    }
    return text;
}

/* UTF-8 to UTF-16; returns the number of UTF-16 units written or needed. */
static size_t utf16(const char *text, WCHAR *out, size_t capacity)
{
    size_t count = 0;
    for (const unsigned char *p = (const unsigned char *)text; *p;) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more == 3 ? 0x07 : more == 2 ? 0x0F : more == 1 ? 0x1F : 0x7F;
        while (more-- > 0 && (*p & 0xC0) == 0x80)
            c = (c << 6) | (*p++ & 0x3F);
        WCHAR units[2] = { (WCHAR)c, 0 };
        int n = 1;
        if (c > 0xFFFF) {
            units[0] = (WCHAR)(0xD800 + ((c - 0x10000) >> 10));
            units[1] = (WCHAR)(0xDC00 + ((c - 0x10000) & 0x3FF));
            n = 2;
        }
        for (int i = 0; i < n; i++, count++)
            if (out != NULL && count < capacity)
                out[count] = units[i];
    }
    return count;
}

DWORD CertNameToStrW(DWORD dwCertEncodingType, const CRYPTOAPI_BLOB *pName, DWORD dwStrType, WCHAR *psz, DWORD csz)
{
    const unsigned char *der = pName != NULL ? pName->pbData : NULL;
    X509_NAME *name = der != NULL ? d2i_X509_NAME(NULL, &der, pName->cbData) : NULL;
    if (name == NULL) {
        SetLastError(CRYPT_E_NO_MATCH);
        if (psz != NULL && csz > 0) psz[0] = 0;
        return 1;
    }
    char *text = x500_string(name);
    X509_NAME_free(name);
    size_t needed = utf16(text, NULL, 0) + 1;
    if (psz == NULL || csz == 0) {
        free(text);
        return (DWORD)needed;
    }
    size_t written = utf16(text, psz, csz - 1);
    if (written > csz - 1) written = csz - 1;
    psz[written] = 0;
    free(text);
    return (DWORD)written + 1;
}
