/*
 * Stand-in for Windows' user32.dll, built as libuser32.so beside NotifierLight.exe, where Mono's
 * DllImport("user32.dll") finds it. It holds only the two calls that SystemHotkey makes. Linux has
 * no system-wide hotkey service to hand them to, so a registration is accepted and nothing ever
 * sends WM_HOTKEY: the Do-Not-Disturb toggle stays in the tray menu.
 */
int RegisterHotKey(void *hWnd, int id, int fsModifiers, int vk)
{
    (void)hWnd; (void)id; (void)fsModifiers; (void)vk;
    return 1;
}

int UnregisterHotKey(void *hWnd, int id)
{
    (void)hWnd; (void)id;
    return 1;
}
