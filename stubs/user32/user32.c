/* Stand-in for the two user32.dll calls of Ecologic's AutoClosingMessageBox (FindWindow and
   SendMessage with WM_CLOSE), on X11: Mono loads it as libuser32.dll.so for DllImport("user32.dll").
   FindWindow(class, title) returns the first viewable top-level window whose name is the title;
   SendMessage(window, WM_CLOSE) sends it WM_DELETE_WINDOW, which Mono's Windows Forms handles as a
   close. The class name is not looked at. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <stdint.h>
#include <string.h>
#include <stdlib.h>

#define WM_CLOSE 0x0010

/* A top-level window (a child of the root, or of a window manager's frame there) that is viewable
   and whose name is the title; a window with no name has the title "". */
static Window cauta(Display *d, Window w, const char *titlu, int adancime)
{
    Window radacina, parinte, *copii = NULL, gasit = 0;
    unsigned int n = 0;
    if (!XQueryTree(d, w, &radacina, &parinte, &copii, &n)) return 0;
    for (unsigned int i = n; i-- > 0 && !gasit;) { /* top of the stacking order first, as Windows does */
        XWindowAttributes a;
        char *nume = NULL;
        if (!XGetWindowAttributes(d, copii[i], &a) || a.map_state != IsViewable) continue;
        int areNume = XFetchName(d, copii[i], &nume) && nume;
        if (strcmp(areNume ? nume : "", titlu) == 0 && (areNume || adancime == 1)) gasit = copii[i];
        if (nume) XFree(nume);
    }
    for (unsigned int i = n; i-- > 0 && !gasit && adancime == 1;) gasit = cauta(d, copii[i], titlu, 2);
    if (copii) XFree(copii);
    return gasit;
}

static int ignora(Display *d, XErrorEvent *e) { (void)d; (void)e; return 0; }

intptr_t FindWindow(const char *clasa, const char *titlu)
{
    (void)clasa;
    if (!titlu) return 0;
    Display *d = XOpenDisplay(NULL);
    if (!d) return 0;
    XSetErrorHandler(ignora);
    Window w = cauta(d, DefaultRootWindow(d), titlu, 1);
    XCloseDisplay(d);
    return (intptr_t)w;
}

intptr_t SendMessage(intptr_t fereastra, uint32_t mesaj, intptr_t wParam, intptr_t lParam)
{
    (void)wParam; (void)lParam;
    if (mesaj != WM_CLOSE || !fereastra) return 0;
    Display *d = XOpenDisplay(NULL);
    if (!d) return 0;
    XEvent e;
    memset(&e, 0, sizeof e);
    e.xclient.type = ClientMessage;
    e.xclient.window = (Window)fereastra;
    e.xclient.message_type = XInternAtom(d, "WM_PROTOCOLS", False);
    e.xclient.format = 32;
    e.xclient.data.l[0] = (long)XInternAtom(d, "WM_DELETE_WINDOW", False);
    e.xclient.data.l[1] = CurrentTime;
    XSendEvent(d, (Window)fereastra, False, NoEventMask, &e);
    XCloseDisplay(d);
    return 0;
}
