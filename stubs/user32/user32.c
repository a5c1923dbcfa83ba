/*
 * Stand-in for the user32.dll functions that ObroVik.dll calls, for Mono's Windows Forms on X11.
 * A window handle there is the X window of the control. PostMessage sends the message as the
 * client message by which Mono's X11 driver posts messages to its own queue ("_SWF_PostMessageAtom":
 * window handle, message, wParam, lParam), so the control's WndProc receives it. GetWindowRect
 * gives the window's rectangle on the screen.
 */
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>

typedef struct { int32_t left, top, right, bottom; } rect;

int32_t PostMessage(intptr_t hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
	Display *display = XOpenDisplay(NULL);
	XEvent event;
	Status sent;
	if (!display || !hwnd)
		return 0;
	memset(&event, 0, sizeof(event));
	event.xclient.type = ClientMessage;
	event.xclient.display = display;
	event.xclient.window = (Window)hwnd;
	event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
	event.xclient.format = 32;
	event.xclient.data.l[0] = (long)hwnd;
	event.xclient.data.l[1] = (long)msg;
	event.xclient.data.l[2] = (long)wparam;
	event.xclient.data.l[3] = (long)lparam;
	sent = XSendEvent(display, (Window)hwnd, False, NoEventMask, &event);
	XFlush(display);
	XCloseDisplay(display);
	return sent != 0;
}

int32_t PostMessageW(intptr_t hwnd, int32_t msg, intptr_t wparam, intptr_t lparam)
{
	return PostMessage(hwnd, msg, wparam, lparam);
}

int32_t GetWindowRect(intptr_t hwnd, rect *r)
{
	Display *display = XOpenDisplay(NULL);
	XWindowAttributes attributes;
	Window child;
	int x = 0, y = 0;
	int32_t ok = 0;
	if (!display || !r)
		return 0;
	if (XGetWindowAttributes(display, (Window)hwnd, &attributes)) {
		XTranslateCoordinates(display, (Window)hwnd, attributes.root, 0, 0, &x, &y, &child);
		r->left = x;
		r->top = y;
		r->right = x + attributes.width;
		r->bottom = y + attributes.height;
		ok = 1;
	}
	XCloseDisplay(display);
	return ok;
}
