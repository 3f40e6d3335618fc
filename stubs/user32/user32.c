/* Stand-in for the Windows host's user32.dll under Mono on X11: the three functions that
   NEMTickerForm imports. Built by stubs/Stubs.csproj into libuser32.dll.so, which Mono finds
   beside NEMTicker.exe before its own mapping. */
#include <X11/Xlib.h>

typedef struct { int x, y; } POINT;

/* There is no Windows message queue here: nothing handles the message. */
int SendMessage(void *hwnd, int message, int wParam, void *lParam) { return 0; }

/* X11 windows have no owner chain: every window is its own top-level owner. */
void *GetWindow(void *hwnd, int cmd) { return 0; }

/* The pointer's position on the root window of the default display. */
int GetCursorPos(POINT *point)
{
	Display *display = XOpenDisplay(NULL);
	Window root, child;
	int x, y, windowX, windowY;
	unsigned int mask;
	int found;
	if (display == NULL) return 0;
	found = XQueryPointer(display, DefaultRootWindow(display), &root, &child, &x, &y, &windowX, &windowY, &mask);
	XCloseDisplay(display);
	if (found) { point->x = x; point->y = y; }
	return found;
}
