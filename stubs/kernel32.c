/* Stand-in for Windows' kernel32, which Mono on Linux lacks. CleanMemory P/Invokes
 * GetSystemInfo only; this fills Windows' SYSTEM_INFO layout (pointer-sized fields included)
 * with the page size and processor count from the system. */
#include <string.h>
#include <unistd.h>

typedef struct {
    unsigned int dwOemId;
    unsigned int dwPageSize;
    void *lpMinimumApplicationAddress;
    void *lpMaximumApplicationAddress;
    size_t dwActiveProcessorMask;
    unsigned int dwNumberOfProcessors;
    unsigned int dwProcessorType;
    unsigned int dwAllocationGranularity;
    unsigned short wProcessorLevel;
    unsigned short wProcessorRevision;
} SYSTEM_INFO;

void GetSystemInfo(SYSTEM_INFO *info)
{
    memset(info, 0, sizeof(*info));
    info->dwPageSize = (unsigned int)sysconf(_SC_PAGESIZE);
    info->dwNumberOfProcessors = (unsigned int)sysconf(_SC_NPROCESSORS_ONLN);
}
