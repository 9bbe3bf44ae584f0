/*
 * Plain stand-in for Windows' user32.dll, built as libuser32.so so that Mono finds it for
 * [DllImport("user32.dll")]. It lets the framework's code run on Linux:
 *   SetWindowsHookEx, UnhookWindowsHookEx, CallNextHookEx  (Statistics' mouse hook)
 *   MessageBox                                             (ExtenderManager.ErrorMessage)
 * For WH_MOUSE, when DISPLAY names an X server, a thread follows the X pointer (libX11 is loaded
 * at run time, so no X headers are needed) and calls the hook procedure for every move with a
 * mouse-hook struct laid out as Statistics.MouseHookStruct, until the hook is removed. Each call
 * runs on a short-lived thread of its own (pthread_create + pthread_join), so the thread that
 * entered managed code ends each time and Mono doesn't wait for it at exit. With no DISPLAY (or
 * no libX11) the hook is installed and never called.
 * Strings come from Mono as UTF-8 (CharSet.Auto on Unix).
 */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#define WH_MOUSE 7
#define WM_MOUSEMOVE 0x200
#define IDOK 1
#define POLL_MS 15

typedef int (*HOOKPROC)(int nCode, intptr_t wParam, intptr_t lParam);

/* Laid out as Statistics.MouseHookStruct: Win32Point pt; int hwnd, wHitTestCode, dwExtraInfo. */
typedef struct
{
	int32_t x;
	int32_t y;
	int32_t hwnd;
	int32_t wHitTestCode;
	int32_t dwExtraInfo;
} MOUSEHOOKSTRUCT;

/* The few libX11 entry points used, resolved with dlsym. */
typedef unsigned long XWindow;
typedef void *(*XOpenDisplay_t)(const char *name);
typedef int (*XCloseDisplay_t)(void *dpy);
typedef XWindow (*XDefaultRootWindow_t)(void *dpy);
typedef int (*XQueryPointer_t)(void *dpy, XWindow w, XWindow *root, XWindow *child,
	int *root_x, int *root_y, int *win_x, int *win_y, unsigned int *mask);

static void *x11;
static XOpenDisplay_t pXOpenDisplay;
static XCloseDisplay_t pXCloseDisplay;
static XDefaultRootWindow_t pXDefaultRootWindow;
static XQueryPointer_t pXQueryPointer;

typedef struct Hook
{
	int handle;
	HOOKPROC proc;
	void *display;
	pthread_t thread;
	pthread_t caller;
	volatile int calling;
	MOUSEHOOKSTRUCT mhs;
	volatile int stop;
	int detached;
	struct Hook *next;
} Hook;

static pthread_mutex_t hooks_lock = PTHREAD_MUTEX_INITIALIZER;
static Hook *hooks;
static int next_handle = 1;

static int load_x11(void)
{
	if (x11) return 1;
	x11 = dlopen("libX11.so.6", RTLD_NOW | RTLD_LOCAL);
	if (!x11) return 0;
	pXOpenDisplay = (XOpenDisplay_t)dlsym(x11, "XOpenDisplay");
	pXCloseDisplay = (XCloseDisplay_t)dlsym(x11, "XCloseDisplay");
	pXDefaultRootWindow = (XDefaultRootWindow_t)dlsym(x11, "XDefaultRootWindow");
	pXQueryPointer = (XQueryPointer_t)dlsym(x11, "XQueryPointer");
	if (pXOpenDisplay && pXCloseDisplay && pXDefaultRootWindow && pXQueryPointer) return 1;
	dlclose(x11);
	x11 = NULL;
	return 0;
}

static void *call_proc(void *arg)
{
	Hook *hook = (Hook *)arg;
	hook->proc(0, WM_MOUSEMOVE, (intptr_t)&hook->mhs);
	return NULL;
}

static void *follow_pointer(void *arg)
{
	Hook *hook = (Hook *)arg;
	XWindow root = pXDefaultRootWindow(hook->display);
	XWindow r, c;
	int lastx = 0, lasty = 0, wx, wy, first = 1;
	unsigned int mask;
	struct timespec delay = { 0, POLL_MS * 1000000L };

	while (!hook->stop)
	{
		MOUSEHOOKSTRUCT mhs = { 0, 0, 0, 0, 0 };
		pXQueryPointer(hook->display, root, &r, &c, &mhs.x, &mhs.y, &wx, &wy, &mask);
		if (first)
		{
			first = 0;
		}
		else if (mhs.x != lastx || mhs.y != lasty)
		{
			hook->mhs = mhs;
			hook->calling = 1;
			if (pthread_create(&hook->caller, NULL, call_proc, hook) == 0)
				pthread_join(hook->caller, NULL);
			hook->calling = 0;
		}
		lastx = mhs.x;
		lasty = mhs.y;
		nanosleep(&delay, NULL);
	}
	pXCloseDisplay(hook->display);
	if (hook->detached) free(hook);
	return NULL;
}

int SetWindowsHookEx(int idHook, HOOKPROC lpfn, void *hInstance, int threadId)
{
	Hook *hook = calloc(1, sizeof(Hook));
	if (!hook) return 0;
	hook->proc = lpfn;

	if (idHook == WH_MOUSE && getenv("DISPLAY") && load_x11())
	{
		hook->display = pXOpenDisplay(NULL);
		if (hook->display && pthread_create(&hook->thread, NULL, follow_pointer, hook) != 0)
		{
			pXCloseDisplay(hook->display);
			hook->display = NULL;
		}
	}

	pthread_mutex_lock(&hooks_lock);
	hook->handle = next_handle++;
	hook->next = hooks;
	hooks = hook;
	pthread_mutex_unlock(&hooks_lock);
	return hook->handle;
}

int UnhookWindowsHookEx(int idHook)
{
	Hook **p, *hook = NULL;

	pthread_mutex_lock(&hooks_lock);
	for (p = &hooks; *p; p = &(*p)->next)
	{
		if ((*p)->handle == idHook)
		{
			hook = *p;
			*p = hook->next;
			break;
		}
	}
	pthread_mutex_unlock(&hooks_lock);
	if (!hook) return 0;

	if (hook->display)
	{
		hook->stop = 1;
		/* Unhooked from inside the hook procedure: the thread ends by itself after it returns. */
		if (hook->calling && pthread_equal(hook->caller, pthread_self()))
		{
			hook->detached = 1;
			pthread_detach(hook->thread);
			return 1;
		}
		pthread_join(hook->thread, NULL);
	}
	free(hook);
	return 1;
}

int CallNextHookEx(int idHook, int nCode, intptr_t wParam, intptr_t lParam)
{
	return 0;
}

unsigned int MessageBox(void *hWnd, const char *text, const char *caption, unsigned int type)
{
	fprintf(stderr, "[%s] %s\n", caption ? caption : "", text ? text : "");
	fflush(stderr);
	return IDOK;
}
