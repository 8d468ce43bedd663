/* Stand-in for Windows' winscard.dll, a smart-card reader being a device: the calls ZalroRio's
   SCardProvider makes, in winscard.h's layouts and status codes. The readers and their cards
   come from the setting ZALRORIO_CARD_READERS: readers separated by ';', each "name=card" when a
   card is inside or "name=empty" when not, e.g. "Reader 0=card;Reader 1=empty". */
#include <stdlib.h>
#include <string.h>
#include "winapi.h"

#define SCARD_S_SUCCESS 0u
#define SCARD_E_INVALID_HANDLE 0x80100003u
#define SCARD_E_INSUFFICIENT_BUFFER 0x80100008u
#define SCARD_E_UNKNOWN_READER 0x80100009u
#define SCARD_E_NO_READERS_AVAILABLE 0x8010002Eu
#define SCARD_W_REMOVED_CARD 0x80100069u
#define SCARD_PROTOCOL_T1 2u
#define CONTEXT_MAGIC 0x5CA4Du

/* Calls found for each reader of the setting: its name and whether a card is inside. */
static size_t readers(void (*found)(const char *name, size_t length, int card, void *state), void *state)
{
    const char *setting = getenv("ZALRORIO_CARD_READERS");
    size_t count = 0;
    while (setting != NULL && *setting) {
        const char *end = strchr(setting, ';'), *equals = strchr(setting, '=');
        if (end == NULL) end = setting + strlen(setting);
        size_t length = (equals != NULL && equals < end ? equals : end) - setting;
        int card = equals != NULL && equals < end && (size_t)(end - equals - 1) == 4 && strncmp(equals + 1, "card", 4) == 0;
        if (length > 0) {
            found(setting, length, card, state);
            count++;
        }
        setting = *end ? end + 1 : end;
    }
    return count;
}

typedef struct { char *out; size_t used; } LIST;
static void add_name(const char *name, size_t length, int card, void *state)
{
    LIST *list = state;
    if (list->out != NULL) {
        memcpy(list->out + list->used, name, length);
        list->out[list->used + length] = 0;
    }
    list->used += length + 1;
}

typedef struct { const char *name; int found; int card; } LOOKUP;
static void match_name(const char *name, size_t length, int card, void *state)
{
    LOOKUP *lookup = state;
    if (strlen(lookup->name) == length && strncmp(lookup->name, name, length) == 0) {
        lookup->found = 1;
        lookup->card = card;
    }
}

DWORD SCardEstablishContext(DWORD dwScope, const void *pvReserved1, const void *pvReserved2, uintptr_t *phContext)
{
    *phContext = CONTEXT_MAGIC;
    return SCARD_S_SUCCESS;
}

DWORD SCardIsValidContext(uintptr_t hContext)
{
    return hContext == CONTEXT_MAGIC ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
}

DWORD SCardReleaseContext(uintptr_t hContext)
{
    return SCardIsValidContext(hContext);
}

DWORD SCardListReadersA(uintptr_t hContext, const char *mszGroups, char *mszReaders, DWORD *pcchReaders)
{
    if (hContext != CONTEXT_MAGIC)
        return SCARD_E_INVALID_HANDLE;
    LIST list = { NULL, 0 };
    if (readers(add_name, &list) == 0)
        return SCARD_E_NO_READERS_AVAILABLE;
    DWORD needed = (DWORD)list.used + 1;
    if (mszReaders != NULL && *pcchReaders < needed) {
        *pcchReaders = needed;
        return SCARD_E_INSUFFICIENT_BUFFER;
    }
    *pcchReaders = needed;
    if (mszReaders != NULL) {
        list.out = mszReaders;
        list.used = 0;
        readers(add_name, &list);
        mszReaders[list.used] = 0;
    }
    return SCARD_S_SUCCESS;
}

DWORD SCardConnectA(uintptr_t hContext, const char *szReader, DWORD dwShareMode, DWORD dwPreferredProtocols, uintptr_t *phCard, DWORD *pdwActiveProtocol)
{
    if (hContext != CONTEXT_MAGIC)
        return SCARD_E_INVALID_HANDLE;
    LOOKUP lookup = { szReader != NULL ? szReader : "", 0, 0 };
    readers(match_name, &lookup);
    if (!lookup.found)
        return SCARD_E_UNKNOWN_READER;
    if (!lookup.card)
        return SCARD_W_REMOVED_CARD;
    *phCard = CONTEXT_MAGIC + 1;
    *pdwActiveProtocol = SCARD_PROTOCOL_T1;
    return SCARD_S_SUCCESS;
}

DWORD SCardDisconnect(uintptr_t hCard, DWORD dwDisposition)
{
    return hCard == CONTEXT_MAGIC + 1 ? SCARD_S_SUCCESS : SCARD_E_INVALID_HANDLE;
}
