/* Stand-in for Windows' kernel32.dll: GetLastError, the one call ZalroRio makes, returns what the
   other stand-ins (crypt32, advapi32, winscard) last set on the calling thread with SetLastError.
   SetLastError sets errno too, which Mono reads for Marshal.GetLastWin32Error. */
#include <errno.h>
#include <stdint.h>

static __thread uint32_t last_error;

uint32_t GetLastError(void)
{
    return last_error;
}

void SetLastError(uint32_t error)
{
    last_error = error;
    errno = (int)error;
}
