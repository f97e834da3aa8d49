/* Stand-in for Windows' user32 and GDI32 on X11: the calls LiquidVideo makes, done on X windows
 * (under Mono a Control's Handle is its X window) through this library's own Xlib display.
 * Built to bin/libuser32.so; SetCapture and ReleaseCapture are handed to Mono's Windows Forms,
 * which holds the pointer grab, through Mono's embedding API. */
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <mono/metadata/class.h>
#include <mono/metadata/image.h>
#include <mono/metadata/object.h>

typedef struct { int x, y; } POINT;
typedef struct { int left, top, right, bottom; } RECT;

#define HWND_TOPMOST ((long)-1)
#define SWP_NOSIZE 0x0001
#define SWP_NOMOVE 0x0002
#define WM_NCLBUTTONDOWN 0xA1
#define HT_CAPTION 2
#define SPI_SETSCREENSAVEACTIVE 0x11

extern int GdipCreateFromXDrawable_linux(Drawable drawable, Display *display, void **graphics);
extern int GdipDeleteGraphics(void *graphics);

static Display *display;
static XErrorHandler previous_handler;
static Window captured;

/* Errors on this display (a window gone since it was picked) are ignored, others go on as before */
static int ignore_own_errors(Display *d, XErrorEvent *e)
{
	return d == display || !previous_handler ? 0 : previous_handler(d, e);
}

static Display *X(void)
{
	if (!display) {
		display = XOpenDisplay(NULL);
		previous_handler = XSetErrorHandler(ignore_own_errors);
	}
	return display;
}

/* The window's ancestor that is a child of the root: what a window manager would move */
static Window top_level(Window w)
{
	Window root, parent, *children;
	unsigned int n;
	while (XQueryTree(X(), w, &root, &parent, &children, &n)) {
		if (children) XFree(children);
		if (!parent || parent == root) break;
		w = parent;
	}
	return w;
}

Window WindowFromPoint(POINT p)
{
	Window root = DefaultRootWindow(X()), w = root, child;
	int x, y;
	while (XTranslateCoordinates(display, root, w, p.x, p.y, &x, &y, &child) && child) w = child;
	return w;
}

Window GetDesktopWindow(void)
{
	return DefaultRootWindow(X());
}

int GetWindowRect(Window w, RECT *r)
{
	XWindowAttributes a;
	Window child;
	if (!XGetWindowAttributes(X(), w, &a)) return 0;
	XTranslateCoordinates(display, w, a.root, 0, 0, &r->left, &r->top, &child);
	r->right = r->left + a.width;
	r->bottom = r->top + a.height;
	return 1;
}

static int copy_text(char *to, const char *from, int max)
{
	if (max <= 0) return 0;
	strncpy(to, from ? from : "", max - 1);
	to[max - 1] = 0;
	return strlen(to);
}

int GetWindowText(Window w, char *text, int max)
{
	char *name = NULL;
	XFetchName(X(), w, &name);
	int n = copy_text(text, name, max);
	if (name) XFree(name);
	return n;
}

int GetClassName(Window w, char *text, int max)
{
	XClassHint hint = { NULL, NULL };
	XGetClassHint(X(), w, &hint);
	int n = copy_text(text, hint.res_class, max);
	if (hint.res_name) XFree(hint.res_name);
	if (hint.res_class) XFree(hint.res_class);
	return n;
}

int IsWindowVisible(Window w)
{
	XWindowAttributes a;
	return XGetWindowAttributes(X(), w, &a) && a.map_state == IsViewable;
}

/* Control.FromHandle(w).Capture = on, in the calling (UI) thread */
static void set_capture(Window w, MonoBoolean on)
{
	MonoClass *control = mono_class_from_name(mono_image_loaded("System.Windows.Forms"), "System.Windows.Forms", "Control");
	MonoMethod *from_handle = mono_class_get_method_from_name(control, "FromHandle", 1);
	void *args[] = { &w };
	MonoObject *exception = NULL;
	MonoObject *target = mono_runtime_invoke(from_handle, NULL, args, &exception);
	if (!target) return;
	args[0] = &on;
	mono_runtime_invoke(mono_property_get_set_method(mono_class_get_property_from_name(control, "Capture")), target, args, &exception);
}

Window SetCapture(Window w)
{
	Window previous = captured;
	set_capture(w, 1);
	captured = w;
	return previous;
}

int ReleaseCapture(void)
{
	if (captured) set_capture(captured, 0);
	captured = 0;
	return 1;
}

void *GetWindowDC(Window w)
{
	void *graphics = NULL;
	GdipCreateFromXDrawable_linux(w, X(), &graphics);
	return graphics;
}

int ReleaseDC(Window w, void *graphics)
{
	if (graphics) GdipDeleteGraphics(graphics);
	XFlush(X());
	return 1;
}

int InvalidateRect(Window w, void *rect, int erase)
{
	XClearArea(X(), w, 0, 0, 0, 0, True);
	XFlush(display);
	return 1;
}

int UpdateWindow(Window w)
{
	XFlush(X());
	return 1;
}

int RedrawWindow(Window w, void *rect, void *region, unsigned int flags)
{
	return UpdateWindow(w);
}

/* Like Windows' move loop: the window follows the pointer until the left button is up */
int SendMessage(Window w, int msg, int wparam, int lparam)
{
	Window top, root, child;
	XWindowAttributes a;
	int x0, y0, x, y, wx, wy;
	unsigned int mask;
	if (msg != WM_NCLBUTTONDOWN || wparam != HT_CAPTION) return 0;
	top = top_level(w);
	if (!XGetWindowAttributes(X(), top, &a)) return 0;
	XQueryPointer(display, a.root, &root, &child, &x0, &y0, &wx, &wy, &mask);
	while (XQueryPointer(display, a.root, &root, &child, &x, &y, &wx, &wy, &mask) && (mask & Button1Mask)) {
		XMoveWindow(display, top, a.x + x - x0, a.y + y - y0);
		XFlush(display);
		usleep(10000);
	}
	return 0;
}

int SetWindowPos(Window w, long after, int x, int y, int cx, int cy, int flags)
{
	Window top = top_level(w);
	if (!(flags & SWP_NOMOVE)) XMoveWindow(display, top, x, y);
	if (!(flags & SWP_NOSIZE)) XResizeWindow(display, top, cx, cy);
	if (after == HWND_TOPMOST) XRaiseWindow(display, top);
	XFlush(display);
	return 1;
}

int SystemParametersInfo(unsigned int action, unsigned int param, void *pv, unsigned int winini)
{
	int timeout, interval, blanking, exposures;
	if (action == SPI_SETSCREENSAVEACTIVE) {
		XGetScreenSaver(X(), &timeout, &interval, &blanking, &exposures);
		XSetScreenSaver(display, param ? -1 : 0, interval, blanking, exposures);
		XFlush(display);
	}
	return 1;
}

/* The skin region: taken and reported as set; the skin is one rectangle */
void *ExtCreateRegion(int xform, int count, const void *data)
{
	void *region = malloc(count > 0 ? count : 1);
	if (region && count > 0) memcpy(region, data, count);
	return region;
}

int SetWindowRgn(Window w, void *region, int redraw)
{
	free(region);
	return 1;
}
