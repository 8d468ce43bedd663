/* Windows types and error codes shared by the native stand-ins. */
#include <stdint.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;

typedef struct { DWORD cbData; uint8_t *pbData; } CRYPTOAPI_BLOB;

void SetLastError(uint32_t error);
