/* Stand-in for the Windows system libraries (user32.dll, kernel32.dll), which do not exist here:
 * only the functions the product calls, each answering as Windows does when it finds nothing.
 * Mapped in by a <dllmap> in the .exe.config beside each program that imports them, and in
 * ZalreTix.Common.dll.config for the shared library. */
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

/* ZalreTix.Common, Windows.WindowsHelper: no windows and no console here */

/* BOOL SetForegroundWindow(HWND hWnd): no such window, so FALSE */
int32_t SetForegroundWindow(void *hWnd)
{
    return 0;
}

/* HWND GetForegroundWindow(void): no window has the focus, so NULL */
void *GetForegroundWindow(void)
{
    return NULL;
}

/* BOOL ShowWindow(HWND hWnd, int nCmdShow): no such window, so FALSE */
int32_t ShowWindow(void *hWnd, int32_t nCmdShow)
{
    return 0;
}

/* HWND GetAncestor(HWND hwnd, UINT gaFlags): no such window, so NULL */
void *GetAncestor(void *hWnd, uint32_t gaFlags)
{
    return NULL;
}

/* BOOL PostMessage(HWND hWnd, UINT Msg, WPARAM wParam, LPARAM lParam): no such window, so FALSE */
int32_t PostMessage(void *hWnd, uint32_t msg, int32_t wParam, int32_t lParam)
{
    return 0;
}

/* HWND GetConsoleWindow(void): no console, so NULL */
void *GetConsoleWindow(void)
{
    return NULL;
}

/* BOOL AllocConsole(void): no console can be made, so FALSE */
int32_t AllocConsole(void)
{
    return 0;
}

/* ZalreTix.Common, FileHelper.CompressFolder: no NTFS volume to open */

/* HANDLE CreateFileW(...): nothing opened, so INVALID_HANDLE_VALUE */
void *CreateFile(const void *name, uint32_t access, uint32_t share, void *security, uint32_t creation,
                 uint32_t flags, void *templ)
{
    return (void *)(intptr_t)-1;
}

/* BOOL DeviceIoControl(...): no such device, so FALSE */
int32_t DeviceIoControl(void *device, uint32_t code, void *in, int32_t inSize, void *out, int32_t outSize,
                        int32_t *returned, void *overlapped)
{
    if (returned != NULL)
        *returned = 0;
    return 0;
}

/* ZalreTix.Common, Windows.Multimedia: flashing a window's caption and taskbar button */

/* BOOL FlashWindowEx(PFLASHWINFO pfwi): the state before the call; no window of Windows' is drawn
 * active here, so FALSE */
int32_t FlashWindowEx(void *pfwi)
{
    return 0;
}
