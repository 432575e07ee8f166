/*
 * Stand-in for Windows' user32.dll, built to libuser32.so: only SendMessageW, which the plugin
 * imports to talk to Winamp. Each call is handed to the handler that the Winamp stand-in registers.
 */
typedef int (*SendMessageHandler)(void *hwnd, int msg, int wParam, int lParam);

static SendMessageHandler handler;

void SetSendMessageHandler(SendMessageHandler h)
{
	handler = h;
}

int SendMessageW(void *hwnd, int msg, int wParam, int lParam)
{
	return handler ? handler(hwnd, msg, wParam, lParam) : 0;
}
