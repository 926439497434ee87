/* Stands in for GetShortPathName of kernel32.dll, the Windows API that BarTenderPrint calls
   through DllImport("kernel32.dll "). Built by src/PDAService.csproj with gcc into the output as
   "libkernel32.dll .so", the name .NET probes for it here. Strings are UTF-16. A path here is its
   own short path: it is copied when it fits the buffer and its length returned; otherwise, as on
   Windows, the size needed (with the terminating null) is returned. */
#include <stdint.h>

int GetShortPathName(const uint16_t *path, uint16_t *shortPath, int size)
{
    int n = 0;
    if (!path) return 0;
    while (path[n]) n++;
    if (!shortPath || n >= size) return n + 1;
    for (int i = 0; i <= n; i++) shortPath[i] = path[i];
    return n;
}
