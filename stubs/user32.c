/* Stand-in of Windows' user32.dll for Mono off Windows: the entries Studio imports, each doing nothing and answering as Windows does for "no scroll bar" / "done". */
#include <stdint.h>

/* BOOL GetScrollInfo(HWND, int, LPSCROLLINFO): FALSE, so the caller draws nothing. */
int GetScrollInfo(void *window, int bar, void *info) { return 0; }

/* LRESULT SendMessage(HWND, UINT, WPARAM, LPARAM): 0. Exported as SendMessageW (what Mono binds for CharSet.Unicode) and SendMessage. */
intptr_t SendMessage(void *window, int message, intptr_t wParam, intptr_t lParam) { return 0; }
intptr_t SendMessageW(void *window, int message, intptr_t wParam, intptr_t lParam) { return 0; }

/* BOOL ReleaseCapture(void): TRUE. */
int ReleaseCapture(void) { return 1; }

/* BOOL ShowScrollBar(HWND, int, BOOL): TRUE. */
int ShowScrollBar(void *window, int bar, int show) { return 1; }
