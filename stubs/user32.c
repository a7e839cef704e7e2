/* Stand-in for user32.dll on Linux: only the members the plug-in and the host stand-in call. */
#include <stdio.h>

typedef int (*WNDPROC)(int hwnd, int msg, int wParam, void *lParam);

static int window;
static WNDPROC procedure;

int SetWindowLong(int hwnd, int index, WNDPROC proc)
{
	window = hwnd;
	procedure = proc;
	return 0;
}

int SendMessage(int hwnd, int msg, int wParam, void *lParam)
{
	if (hwnd != window || !procedure)
		return 0;
	return procedure(hwnd, msg, wParam, lParam);
}

int MessageBox(int h, const char *text, const char *caption, int type)
{
	printf("[%s] %s\n", caption, text);
	fflush(stdout);
	return 1;
}
