/* Stand-in for Windows' user32.dll, built on Linux beside the program as user32.dll.
   It gives the two calls the instrument makes plain answers; the window does not move. */

int ReleaseCapture(void) {
    return 1;
}

int SendMessage(void *hWnd, int Msg, int wParam, int lParam) {
    return 0;
}
