/* Stand-in for the Windows system libraries (user32.dll), which do not exist here: only the
 * functions the product calls, each answering as Windows does when it finds nothing.
 * Mapped in by a <dllmap> in the .exe.config beside each program that imports them. */
#include <stdint.h>
#include <stddef.h>

/* HWND FindWindow(LPCSTR lpClassName, LPCSTR lpWindowName): there are no windows, so NULL */
void *FindWindow(const char *lpClassName, const char *lpWindowName)
{
    return NULL;
}

/* DWORD GetWindowThreadProcessId(HWND hWnd, LPDWORD lpdwProcessId): no such window, so 0 */
uint32_t GetWindowThreadProcessId(void *hWnd, uint32_t *lpdwProcessId)
{
    if (lpdwProcessId != NULL)
        *lpdwProcessId = 0;
    return 0;
}
