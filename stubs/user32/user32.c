/*
 * Plain stand-in for the few user32.dll calls in Welveno's single-instance code
 * (MainApplicationUI), built into libuser32.so beside Welveno.exe so that Mono finds it for
 * DllImport("user32.dll"). It is not the Windows API: window properties are kept per window in
 * this process only, EnumWindows calls back for the windows that hold one, and SendMessage
 * delivers nothing (there is no other process's window to reach) and returns 0.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int (*enum_windows_proc)(intptr_t hwnd, int lparam);

struct prop {
    intptr_t hwnd;
    char *name;
    intptr_t value;
    struct prop *next;
};

static struct prop *props = NULL;

static struct prop **find(intptr_t hwnd, const char *name)
{
    struct prop **p = &props;
    while (*p && ((*p)->hwnd != hwnd || strcmp((*p)->name, name) != 0))
        p = &(*p)->next;
    return p;
}

int SetProp(intptr_t hwnd, const char *name, int value)
{
    struct prop **p = find(hwnd, name);
    if (!*p) {
        *p = calloc(1, sizeof(struct prop));
        if (!*p)
            return 0;
        (*p)->hwnd = hwnd;
        (*p)->name = strdup(name);
    }
    (*p)->value = value;
    return 1;
}

intptr_t GetProp(intptr_t hwnd, const char *name)
{
    struct prop *p = *find(hwnd, name);
    return p ? p->value : 0;
}

intptr_t RemoveProp(intptr_t hwnd, const char *name)
{
    struct prop **p = find(hwnd, name);
    struct prop *gone = *p;
    intptr_t value;
    if (!gone)
        return 0;
    value = gone->value;
    *p = gone->next;
    free(gone->name);
    free(gone);
    return value;
}

int EnumWindows(enum_windows_proc callback, int lparam)
{
    struct prop *p, *q;
    for (p = props; p; p = p->next) {
        /* each window once, however many properties it holds */
        for (q = props; q != p && q->hwnd != p->hwnd; q = q->next)
            ;
        if (q == p && callback(p->hwnd, lparam) == 0)
            break;
    }
    return 1;
}

int GetWindowText(int hwnd, char *buffer, unsigned int size)
{
    (void)hwnd;
    if (buffer && size > 0)
        buffer[0] = '\0';
    return 0;
}

int64_t SendMessage(intptr_t hwnd, unsigned int msg, unsigned int wparam, void *lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}
