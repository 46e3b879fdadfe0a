/*
 * Stand-in for Windows' user32, which can't be had here: the program's one window, owned by this
 * process. SetWindowTextW prints the new title as a line "window title: <title>";
 * user32_get_window_title reads it back (not part of user32).
 */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

#define WINDOW ((void *)1)

typedef int (*enum_windows_proc)(void *hwnd, intptr_t lparam);

static char title[1024];

int EnumWindows(enum_windows_proc proc, intptr_t lparam)
{
    proc(WINDOW, lparam);
    return 1;
}

unsigned int GetWindowThreadProcessId(void *hwnd, intptr_t *process_id)
{
    if (hwnd != WINDOW)
        return 0;
    *process_id = getpid();
    return (unsigned int)getpid();
}

/* The title comes as UTF-16 and is kept as UTF-8. */
int SetWindowTextW(void *hwnd, const uint16_t *text)
{
    if (hwnd != WINDOW)
        return 0;
    size_t in_len = 0, out_len = sizeof title - 1;
    while (text[in_len])
        in_len++;
    in_len *= 2;
    char *in = (char *)text, *out = title;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &in, &in_len, &out, &out_len);
    iconv_close(cd);
    *out = 0;
    printf("window title: %s\n", title);
    fflush(stdout);
    return 1;
}

const char *user32_get_window_title(void)
{
    return title;
}
