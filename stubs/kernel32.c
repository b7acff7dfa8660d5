/* Stand-in for Windows' kernel32, which Mono on Linux lacks. CleanMemory P/Invokes
 * GetSystemInfo only; this fills the page size and processor count from the system. */
#include <string.h>
#include <unistd.h>

typedef struct {
    unsigned int dwOemId;
    unsigned int dwPageSize;
    unsigned int lpMinimumApplicationAddress;
    unsigned int lpMaximumApplicationAddress;
    unsigned int dwActiveProcessorMask;
    unsigned int dwNumberOfProcessors;
    unsigned int dwProcessorType;
    unsigned int dwAllocationGranularity;
    unsigned int dwProcessorLevel;
    unsigned int dwProcessorRevision;
} SYSTEM_INFO;

void GetSystemInfo(SYSTEM_INFO *info)
{
    memset(info, 0, sizeof(*info));
    info->dwPageSize = (unsigned int)sysconf(_SC_PAGESIZE);
    info->dwNumberOfProcessors = (unsigned int)sysconf(_SC_NPROCESSORS_ONLN);
}
