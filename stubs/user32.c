/* Stand-in for the four user32.dll calls in src/Win32.cs, for Mono on Linux: they do nothing.
   Build: gcc -shared -fPIC -O2 -o libuser32.so stubs/user32.c (beside the exe) */
int SetScrollPos(void *hWnd, int nBar, int nPos, int bRedraw) { return 0; }
int SendMessage(void *hWnd, int wMsg, int wParam, int lParam) { return 0; }
int GetScrollPos(void *hWnd, int nBar) { return 0; }
int PostMessageA(void *hWnd, int msg, int wParam, int lParam) { return 1; }
