/* Stand-in for Windows' user32.dll, for running the program under Mono on Linux.
 * MainForm.SetCue calls SendMessage(EM_SETCUEBANNER) on the domain TextBox; Mono has no
 * user32.dll, so this library exports SendMessageW that does nothing and returns 0: the cue
 * text is simply not shown. Build: gcc -shared -fPIC -o <exe folder>/libuser32.dll.so stubs/user32.c */
#include <stdint.h>

intptr_t SendMessageW(void *window, int message, intptr_t wparam, const void *lparam)
{
    return 0;
}
