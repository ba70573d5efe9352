/* STAND-IN: the two user32 functions that MainWindow imports (GetSystemMenu, DeleteMenu), which
 * Mono has no library for. X11 windows have no Windows window menu, so there is nothing to remove:
 * GetSystemMenu hands back a handle for the window and DeleteMenu reports success. */
#include <stdint.h>

int GetSystemMenu(intptr_t hWnd, int bRevert)
{
    return (int)(hWnd & 0x7fffffff);
}

int DeleteMenu(int hMenu, int uPosition, int uFlags)
{
    return hMenu != 0;
}
