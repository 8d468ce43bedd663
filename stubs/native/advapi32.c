/* Stand-in for Windows' advapi32.dll as a GOST crypto provider, with only the CryptoAPI calls
   ZalroRio makes (CryptoProvider, CryptoProviderHash). libgcrypt does the work: GOST R 34.11-94
   with the CryptoPro parameters, GOST R 34.11-2012 (256 and 512) and GOST R 34.10 signatures.
   It offers provider types 2, 77 and 78, not CryptoPro's 75. A named key container is the plain
   file <container>.key in the folder ZALRORIO_KEY_CONTAINERS names (the CryptoPro stand-in reads
   the same files): the curve's OID, then the private key in hex, big-endian. The machine's key
   sets (CRYPT_MACHINE_KEYSET) are the same files.
   A signature is s||r, big-endian; the hash is read as a little-endian number. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <gcrypt.h>
#include "winapi.h"

#define CRYPT_VERIFYCONTEXT 0xF0000000u
#define CRYPT_MACHINE_KEYSET 0x20u
#define CRYPT_SILENT 0x40u
#define HP_HASHVAL 2
#define HP_HASHSIZE 4
#define ERROR_MORE_DATA 234u
#define NTE_BAD_HASH 0x80090002u
#define NTE_BAD_KEY 0x80090003u
#define NTE_BAD_LEN 0x80090004u
#define NTE_BAD_DATA 0x80090005u
#define NTE_BAD_SIGNATURE 0x80090006u
#define NTE_BAD_ALGID 0x80090008u
#define NTE_BAD_FLAGS 0x80090009u
#define NTE_BAD_TYPE 0x8009000Au
#define NTE_BAD_HASH_STATE 0x8009000Cu
#define NTE_NO_KEY 0x8009000Du
#define NTE_BAD_KEYSET 0x80090016u
#define NTE_PROV_TYPE_NOT_DEF 0x80090017u
#define NTE_FAIL 0x80090020u

typedef struct { char container[512]; } PROVIDER;
typedef struct { gcry_sexp_t key; int size; } KEY;   /* size: bytes of r and of s */
typedef struct { PROVIDER *provider; gcry_md_hd_t md; int algorithm; unsigned char value[64]; int length; int finished; } HASH;

static BOOL fail(uint32_t error)
{
    SetLastError(error);
    return 0;
}

static int ready(void)
{
    if (!gcry_control(GCRYCTL_INITIALIZATION_FINISHED_P)) {
        gcry_check_version(NULL);
        gcry_control(GCRYCTL_INITIALIZATION_FINISHED, 0);
    }
    return 1;
}

static FILE *open_container(const char *name)
{
    const char *folder = getenv("ZALRORIO_KEY_CONTAINERS");
    char path[1024];
    snprintf(path, sizeof(path), "%s/%s.key", folder != NULL ? folder : ".", name);
    return fopen(path, "r");
}

BOOL CryptAcquireContextW(uintptr_t *phProv, const WCHAR *pszContainer, const WCHAR *pszProvider, DWORD dwProvType, DWORD dwFlags)
{
    if (dwProvType != 2 && dwProvType != 77 && dwProvType != 78)
        return fail(NTE_PROV_TYPE_NOT_DEF);
    if ((dwFlags & ~(CRYPT_VERIFYCONTEXT | CRYPT_MACHINE_KEYSET | CRYPT_SILENT)) != 0)
        return fail(NTE_BAD_FLAGS);
    PROVIDER *provider = calloc(1, sizeof(PROVIDER));
    if (!(dwFlags & CRYPT_VERIFYCONTEXT) && pszContainer != NULL) {
        for (size_t i = 0; pszContainer[i] && i < sizeof(provider->container) - 1; i++)
            provider->container[i] = (char)pszContainer[i];
        FILE *file = open_container(provider->container);
        if (file == NULL) {
            free(provider);
            return fail(NTE_BAD_KEYSET);
        }
        fclose(file);
    }
    ready();
    *phProv = (uintptr_t)provider;
    return 1;
}

BOOL CryptReleaseContext(uintptr_t hProv, DWORD dwFlags)
{
    free((PROVIDER *)hProv);
    return 1;
}

BOOL CryptCreateHash(uintptr_t hProv, DWORD Algid, uintptr_t hKey, DWORD dwFlags, uintptr_t *phHash)
{
    int algorithm = Algid == 0x801E ? GCRY_MD_GOSTR3411_CP : Algid == 0x8021 ? GCRY_MD_STRIBOG256 : Algid == 0x8022 ? GCRY_MD_STRIBOG512 : 0;
    if (algorithm == 0)
        return fail(NTE_BAD_ALGID);
    if (hKey != 0 || dwFlags != 0)
        return fail(NTE_BAD_FLAGS);
    HASH *hash = calloc(1, sizeof(HASH));
    hash->provider = (PROVIDER *)hProv;
    hash->algorithm = algorithm;
    hash->length = gcry_md_get_algo_dlen(algorithm);
    if (gcry_md_open(&hash->md, algorithm, 0) != 0) {
        free(hash);
        return fail(NTE_FAIL);
    }
    *phHash = (uintptr_t)hash;
    return 1;
}

BOOL CryptHashData(uintptr_t hHash, const unsigned char *pbData, DWORD dwDataLen, DWORD dwFlags)
{
    HASH *hash = (HASH *)hHash;
    if (dwFlags != 0)
        return fail(NTE_BAD_FLAGS);
    if (hash->finished)
        return fail(NTE_BAD_HASH_STATE);
    gcry_md_write(hash->md, pbData, dwDataLen);
    return 1;
}

static const unsigned char *hash_value(HASH *hash)
{
    if (!hash->finished) {
        memcpy(hash->value, gcry_md_read(hash->md, hash->algorithm), hash->length);
        hash->finished = 1;
    }
    return hash->value;
}

BOOL CryptGetHashParam(uintptr_t hHash, DWORD dwParam, unsigned char *pbData, DWORD *pdwDataLen, DWORD dwFlags)
{
    HASH *hash = (HASH *)hHash;
    DWORD size = dwParam == HP_HASHSIZE ? 4 : dwParam == HP_HASHVAL ? (DWORD)hash->length : 0;
    if (size == 0)
        return fail(NTE_BAD_TYPE);
    if (pbData == NULL || *pdwDataLen < size) {
        int more = pbData != NULL;
        *pdwDataLen = size;
        return more ? fail(ERROR_MORE_DATA) : 1;
    }
    if (dwParam == HP_HASHSIZE) {
        uint32_t length = (uint32_t)hash->length;
        memcpy(pbData, &length, 4);
    } else {
        memcpy(pbData, hash_value(hash), size);
    }
    *pdwDataLen = size;
    return 1;
}

BOOL CryptSetHashParam(uintptr_t hHash, DWORD dwParam, const unsigned char *pbData, DWORD dwFlags)
{
    HASH *hash = (HASH *)hHash;
    if (dwParam != HP_HASHVAL)
        return fail(NTE_BAD_TYPE);
    memcpy(hash->value, pbData, hash->length);
    hash->finished = 1;
    return 1;
}

BOOL CryptDestroyHash(uintptr_t hHash)
{
    HASH *hash = (HASH *)hHash;
    if (hash != NULL) {
        gcry_md_close(hash->md);
        free(hash);
    }
    return 1;
}

static const char *curve_name(const char *oid)
{
    /* The CryptoPro exchange sets are the signature sets A and C under other OIDs. */
    return strcmp(oid, "1.2.643.2.2.36.0") == 0 ? "1.2.643.2.2.35.1" : strcmp(oid, "1.2.643.2.2.36.1") == 0 ? "1.2.643.2.2.35.3" : oid;
}

static int curve_size(const char *oid)
{
    return strncmp(oid, "1.2.643.7.1.2.1.2.", 18) == 0 ? 64 : 32;
}

/* PUBLICKEYBLOB as CspBlobAsnDecoder builds it: a 16-byte BLOBHEADER, the DER parameters
   SEQUENCE { publicKeyParamSet OID, ... }, then X and Y, each little-endian. */
BOOL CryptImportKey(uintptr_t hProv, const unsigned char *pbData, DWORD dwDataLen, uintptr_t hPubKey, DWORD dwFlags, uintptr_t *phKey)
{
    if (dwDataLen < 20 || pbData[0] != 6 || pbData[16] != 0x30 || pbData[18] != 6 || pbData[17] > 127)
        return fail(NTE_BAD_DATA);
    const unsigned char *oid = pbData + 20;
    size_t oid_length = pbData[19], key_length = dwDataLen - 18 - pbData[17];
    const unsigned char *key = pbData + 18 + pbData[17];
    char dotted[128];
    int written = snprintf(dotted, sizeof(dotted), "%d.%d", oid[0] / 40, oid[0] % 40);
    for (size_t i = 1, value = 0; i < oid_length; i++) {
        value = (value << 7) | (oid[i] & 0x7F);
        if (!(oid[i] & 0x80)) {
            written += snprintf(dotted + written, sizeof(dotted) - written, ".%zu", value);
            value = 0;
        }
    }
    int size = curve_size(dotted);
    if (key_length != (size_t)size * 2)
        return fail(NTE_BAD_KEY);
    unsigned char point[129];
    point[0] = 4;
    for (int i = 0; i < size; i++) {
        point[1 + i] = key[size - 1 - i];
        point[1 + size + i] = key[2 * size - 1 - i];
    }
    KEY *result = calloc(1, sizeof(KEY));
    result->size = size;
    if (gcry_sexp_build(&result->key, NULL, "(public-key (ecc (curve %s) (q %b)))", curve_name(dotted), 1 + 2 * size, point) != 0) {
        free(result);
        return fail(NTE_BAD_KEY);
    }
    *phKey = (uintptr_t)result;
    return 1;
}

static KEY *container_key(PROVIDER *provider)
{
    char oid[128], hex[260];
    FILE *file = provider->container[0] ? open_container(provider->container) : NULL;
    if (file == NULL)
        return NULL;
    int read = fscanf(file, "%127s %259s", oid, hex);
    fclose(file);
    gcry_mpi_t d;
    if (read != 2 || gcry_mpi_scan(&d, GCRYMPI_FMT_HEX, hex, 0, NULL) != 0)
        return NULL;
    KEY *key = calloc(1, sizeof(KEY));
    key->size = curve_size(oid);
    gcry_error_t error = gcry_sexp_build(&key->key, NULL, "(private-key (ecc (curve %s) (d %m)))", curve_name(oid), d);
    gcry_mpi_release(d);
    if (error != 0) {
        free(key);
        return NULL;
    }
    return key;
}

BOOL CryptGetUserKey(uintptr_t hProv, DWORD dwKeySpec, uintptr_t *phUserKey)
{
    KEY *key = container_key((PROVIDER *)hProv);
    if (key == NULL)
        return fail(NTE_NO_KEY);
    *phUserKey = (uintptr_t)key;
    return 1;
}

BOOL CryptDestroyKey(uintptr_t hKey)
{
    KEY *key = (KEY *)hKey;
    if (key != NULL) {
        gcry_sexp_release(key->key);
        free(key);
    }
    return 1;
}

static gcry_sexp_t hash_data(HASH *hash)
{
    unsigned char reversed[64];
    const unsigned char *value = hash_value(hash);
    for (int i = 0; i < hash->length; i++)
        reversed[i] = value[hash->length - 1 - i];
    gcry_sexp_t data = NULL;
    gcry_sexp_build(&data, NULL, "(data (flags gost) (value %b))", hash->length, reversed);
    return data;
}

static void put_mpi(gcry_sexp_t signature, const char *name, unsigned char *out, int size)
{
    gcry_sexp_t part = gcry_sexp_find_token(signature, name, 0);
    gcry_mpi_t value = gcry_sexp_nth_mpi(part, 1, GCRYMPI_FMT_USG);
    size_t length = 0;
    unsigned char buffer[80];
    gcry_mpi_print(GCRYMPI_FMT_USG, buffer, sizeof(buffer), &length, value);
    memset(out, 0, size);
    memcpy(out + size - length, buffer, length);
    gcry_mpi_release(value);
    gcry_sexp_release(part);
}

BOOL CryptSignHash(uintptr_t hHash, DWORD dwKeySpec, const WCHAR *sDescription, DWORD dwFlags, unsigned char *pbSignature, DWORD *pdwSigLen)
{
    HASH *hash = (HASH *)hHash;
    KEY *key = container_key(hash->provider);
    if (key == NULL)
        return fail(NTE_NO_KEY);
    DWORD size = 2 * key->size;
    if (pbSignature == NULL || *pdwSigLen < size) {
        int more = pbSignature != NULL;
        *pdwSigLen = size;
        CryptDestroyKey((uintptr_t)key);
        return more ? fail(ERROR_MORE_DATA) : 1;
    }
    gcry_sexp_t data = hash_data(hash), signature = NULL;
    gcry_error_t error = gcry_pk_sign(&signature, data, key->key);
    if (error == 0) {
        put_mpi(signature, "s", pbSignature, key->size);
        put_mpi(signature, "r", pbSignature + key->size, key->size);
        *pdwSigLen = size;
    }
    gcry_sexp_release(signature);
    gcry_sexp_release(data);
    CryptDestroyKey((uintptr_t)key);
    return error == 0 ? 1 : fail(NTE_FAIL);
}

BOOL CryptVerifySignature(uintptr_t hHash, const unsigned char *pbSignature, DWORD dwSigLen, uintptr_t hPubKey, const WCHAR *sDescription, DWORD dwFlags)
{
    HASH *hash = (HASH *)hHash;
    KEY *key = (KEY *)hPubKey;
    if (key == NULL)
        return fail(NTE_BAD_KEY);
    if (dwSigLen != (DWORD)(2 * key->size))
        return fail(NTE_BAD_SIGNATURE);
    gcry_sexp_t data = hash_data(hash), signature = NULL;
    gcry_sexp_build(&signature, NULL, "(sig-val (gost (r %b) (s %b)))", key->size, pbSignature + key->size, key->size, pbSignature);
    gcry_error_t error = gcry_pk_verify(signature, data, key->key);
    gcry_sexp_release(signature);
    gcry_sexp_release(data);
    return error == 0 ? 1 : fail(NTE_BAD_SIGNATURE);
}
