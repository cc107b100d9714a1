/*
 * Stand-in for the two Windows calls of SetupPort's console window: GetConsoleWindow (Kernel32)
 * and ShowWindow (user32.dll). Built by gcc as libKernel32.so and libuser32.so, which Mono loads
 * for those DllImports. There is no console window to hide here: no window, nothing shown.
 */
void *GetConsoleWindow(void) { return 0; }

int ShowWindow(void *hWnd, int nCmdShow) { return 0; }
