/*
 * Stand-in for Windows' user32.dll, for running Nornenia.UI under Mono on Linux.
 * Windows' window manager is a host these machines lack: every entry point that Nornenia.UI
 * imports from user32.dll is exported here and does nothing, answering the "nothing done"
 * value (0, FALSE, a zero handle). Mono loads this file as libuser32.so from the directory
 * of the program before it would fall back to its own support library.
 */
#include <stddef.h>

typedef void *HANDLE;

int TrackMouseEvent(void *tme) { return 0; }
int RedrawWindow(HANDLE hwnd, void *rect, HANDLE rgn, unsigned flags) { return 0; }
HANDLE GetSystemMenu(HANDLE hwnd, int revert) { return NULL; }
int InsertMenu(HANDLE menu, unsigned pos, unsigned flags, size_t id, const void *text) { return 0; }
unsigned CheckMenuItem(HANDLE menu, unsigned id, unsigned check) { return 0; }
HANDLE FindWindow(const void *cls, const void *name) { return NULL; }
int IsWindow(HANDLE hwnd) { return 0; }
int ShowWindow(HANDLE hwnd, int cmd) { return 0; }
int MoveWindow(HANDLE hwnd, int x, int y, int w, int h, int repaint) { return 0; }
int GetWindowRect(HANDLE hwnd, void *rect) { return 0; }
HANDLE GetWindowDC(HANDLE hwnd) { return NULL; }
int ReleaseDC(HANDLE hwnd, HANDLE hdc) { return 0; }
int SendMessage(HANDLE hwnd, unsigned msg, size_t wparam, size_t lparam) { return 0; }
int GetWindowLong(HANDLE hwnd, int index) { return 0; }
int SetWindowLong(HANDLE hwnd, int index, int value) { return 0; }
int SetWindowPos(HANDLE hwnd, HANDLE after, int x, int y, int cx, int cy, unsigned flags) { return 0; }
