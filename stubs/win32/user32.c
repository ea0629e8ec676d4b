/*
 * Stand-in for Windows' user32.dll (built as libuser32.so, which Mono loads for "user32.dll"),
 * with only what OperatingSystemMessagePump calls at run time: window classes, windows, a
 * message queue per thread with its message loop calls, registered window messages and
 * device-notification registrations. It also stands in for the devices, and so for the
 * WM_DEVICECHANGE messages Windows sends.
 *
 * Devices: GALROTRO_DEVICE_EVENTS names a text file. Lines appended to it while a window is
 * registered for device notifications are read (from inside GetMessageW, every 50 ms while the
 * queue is empty; lines written while no window is registered are skipped, as Windows tells
 * nobody). Each line becomes a WM_DEVICECHANGE, with the DEV_BROADCAST structure Windows would
 * build (placed below 2 GiB), for every registered window, whose window procedure gets it from
 * inside its thread's GetMessageW. The lines (ASCII, words split by spaces):
 *
 *   nodes                         DBT_DEVNODES_CHANGED, no structure
 *   arrival NAME | removal NAME   DBT_DEVICEARRIVAL | DBT_DEVICEREMOVECOMPLETE, with:
 *     E: [G: ...] [media] [net]   DEV_BROADCAST_VOLUME: the drives' unit mask, DBTF_MEDIA,
 *                                 DBTF_NET
 *     a name holding # or \       DEV_BROADCAST_DEVICEINTERFACE_W, e.g.
 *                                 \\?\USB#VID_12D1&PID_1506#0123456789#{class GUID}; the class
 *                                 GUID is read from the name's first "#{...}" (zero without one)
 *     any other name (COM7)       DEV_BROADCAST_PORT_W
 *
 * Other lines are skipped.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <time.h>

#define WM_DESTROY 0x0002
#define WM_CLOSE 0x0010
#define WM_QUIT 0x0012
#define WM_DEVICECHANGE 0x0219
#define DBT_DEVNODES_CHANGED 0x0007
#define DBT_DEVICEARRIVAL 0x8000
#define DBT_DEVICEREMOVECOMPLETE 0x8004
#define DBT_DEVTYP_VOLUME 2
#define DBT_DEVTYP_PORT 3
#define DBT_DEVTYP_DEVICEINTERFACE 5
#define DBTF_MEDIA 0x0001
#define DBTF_NET 0x0002
#define DEVICE_NOTIFY_SERVICE_HANDLE 0x1
#define DEVICE_NOTIFY_ALL_INTERFACE_CLASSES 0x4

typedef intptr_t (*WNDPROC)(void *, uint32_t, uintptr_t, intptr_t);

typedef struct
{
    uint32_t cbSize, style;
    WNDPROC lpfnWndProc;
    int32_t cbClsExtra, cbWndExtra;
    void *hInstance, *hIcon, *hCursor, *hbrBackground;
    const uint16_t *lpszMenuName, *lpszClassName;
    void *hIconSm;
} WNDCLASSEXW;

typedef struct
{
    void *hwnd;
    uint32_t message;
    uintptr_t wParam;
    intptr_t lParam;
    uint32_t time;
    int32_t x, y;
} MSG;

typedef struct wndclass
{
    struct wndclass *next;
    uint16_t *name;
    void *instance;
    WNDPROC proc;
} wndclass;

typedef struct broadcast
{
    int holders;
    size_t size;
    uint8_t *data;
} broadcast;

typedef struct entry
{
    struct entry *next;
    MSG msg;
    broadcast *data;
} entry;

typedef struct queue
{
    pthread_cond_t wake;
    entry *sent;    /* device messages, handed to the window procedure inside GetMessageW */
    entry *posted;  /* returned by GetMessageW */
    int quit, exit_code;
} queue;

typedef struct window
{
    struct window *next;
    wndclass *cls;
    queue *owner;
} window;

typedef struct registration
{
    struct registration *next;
    window *recipient;  /* NULL once the window is destroyed */
    uint32_t flags;
    uint8_t class_guid[16];
} registration;

typedef struct message_name
{
    struct message_name *next;
    uint16_t *name;
    uint32_t id;
} message_name;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static pthread_key_t queue_key;
static wndclass *classes;
static window *windows;
static registration *registrations;
static message_name *message_names;
static uint32_t last_message_id = 0xBFFF;
static uint16_t last_atom = 0xBFFF;
static long device_file_offset;

/* ---- UTF-16 names (class and message names match ignoring case, as on Windows) ---- */

static size_t wlen(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

static uint16_t *wdup(const uint16_t *s)
{
    size_t size = (wlen(s) + 1) * sizeof(uint16_t);
    uint16_t *d = malloc(size);
    if (d != NULL)
        memcpy(d, s, size);
    return d;
}

static int wsame(const uint16_t *a, const uint16_t *b)
{
    for (;; a++, b++)
    {
        uint16_t x = (*a < 128) ? (uint16_t)toupper(*a) : *a;
        uint16_t y = (*b < 128) ? (uint16_t)toupper(*b) : *b;
        if (x != y)
            return 0;
        if (x == 0)
            return 1;
    }
}

/* ---- queues ---- */

static void append(entry **list, entry *e)
{
    while (*list != NULL)
        list = &(*list)->next;
    e->next = NULL;
    *list = e;
}

static void broadcast_release(broadcast *b)
{
    if (b != NULL && --b->holders == 0)
    {
        munmap(b->data, b->size);
        free(b);
    }
}

static void entry_free(entry *e)
{
    broadcast_release(e->data);
    free(e);
}

/* Drops the queued messages of a window (w) or all of them (NULL). */
static void purge(entry **list, window *w)
{
    while (*list != NULL)
    {
        entry *e = *list;
        if (w == NULL || e->msg.hwnd == w)
        {
            *list = e->next;
            entry_free(e);
        }
        else
            list = &e->next;
    }
}

static void window_unlink(window *w)
{
    for (window **p = &windows; *p != NULL; p = &(*p)->next)
        if (*p == w)
        {
            *p = w->next;
            break;
        }
    for (registration *r = registrations; r != NULL; r = r->next)
        if (r->recipient == w)
            r->recipient = NULL;
    purge(&w->owner->sent, w);
    purge(&w->owner->posted, w);
    free(w);
}

/* A thread's queue goes with the thread, and so do the windows it still owns. */
static void queue_free(void *value)
{
    queue *q = value;
    pthread_mutex_lock(&lock);
    for (window *w = windows, *next; w != NULL; w = next)
    {
        next = w->next;
        if (w->owner == q)
            window_unlink(w);
    }
    purge(&q->sent, NULL);
    purge(&q->posted, NULL);
    pthread_mutex_unlock(&lock);
    pthread_cond_destroy(&q->wake);
    free(q);
}

static void make_key(void)
{
    pthread_key_create(&queue_key, queue_free);
}

static queue *current_queue(void)
{
    pthread_once(&once, make_key);
    queue *q = pthread_getspecific(queue_key);
    if (q == NULL && (q = calloc(1, sizeof(queue))) != NULL)
    {
        pthread_cond_init(&q->wake, NULL);
        pthread_setspecific(queue_key, q);
    }
    return q;
}

static window *find_window(void *handle)
{
    window *w = windows;
    while (w != NULL && w != handle)
        w = w->next;
    return w;
}

static wndclass *find_class(const uint16_t *name, void *instance)
{
    wndclass *c = classes;
    while (c != NULL && !(c->instance == instance && wsame(c->name, name)))
        c = c->next;
    return c;
}

/* ---- the devices ---- */

/* A DEV_BROADCAST structure of size bytes, zeroed, below 2 GiB, with its header filled. */
static broadcast *broadcast_new(size_t size, uint32_t device_type)
{
    broadcast *b = calloc(1, sizeof(broadcast));
    if (b == NULL)
        return NULL;
    b->data = mmap(NULL, size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
    if (b->data == MAP_FAILED)
    {
        free(b);
        return NULL;
    }
    b->holders = 1;
    b->size = size;
    ((uint32_t *)b->data)[0] = (uint32_t)size;
    ((uint32_t *)b->data)[1] = device_type;
    return b;
}

/* Reads "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}" into the Windows GUID layout (little-endian
   fields on x86). */
static void parse_guid(const char *text, uint8_t guid[16])
{
    uint32_t d1;
    uint16_t d2, d3;
    uint8_t d4[8];
    if (text != NULL
        && sscanf(text, "{%8x-%4hx-%4hx-%2hhx%2hhx-%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx}", &d1, &d2, &d3,
                  &d4[0], &d4[1], &d4[2], &d4[3], &d4[4], &d4[5], &d4[6], &d4[7]) == 11)
    {
        memcpy(guid, &d1, 4);
        memcpy(guid + 4, &d2, 2);
        memcpy(guid + 6, &d3, 2);
        memcpy(guid + 8, d4, 8);
    }
}

/* Queues the message for every registered window; class_guid is NULL but for interfaces. */
static void send_device_change(uint32_t event, broadcast *b, const uint8_t *class_guid)
{
    for (registration *r = registrations; r != NULL; r = r->next)
    {
        if (r->recipient == NULL
            || (class_guid != NULL && !(r->flags & DEVICE_NOTIFY_ALL_INTERFACE_CLASSES)
                && memcmp(r->class_guid, class_guid, 16) != 0))
            continue;
        entry *e = calloc(1, sizeof(entry));
        if (e == NULL)
            continue;
        e->msg.hwnd = r->recipient;
        e->msg.message = WM_DEVICECHANGE;
        e->msg.wParam = event;
        e->msg.lParam = (b != NULL) ? (intptr_t)b->data : 0;
        if ((e->data = b) != NULL)
            b->holders++;
        append(&r->recipient->owner->sent, e);
        pthread_cond_signal(&r->recipient->owner->wake);
    }
    broadcast_release(b);
}

static int is_drive(const char *word)
{
    return isalpha((unsigned char)word[0]) && word[1] == ':' && word[2] == 0;
}

static void read_line(char *line)
{
    char *rest;
    char *verb = strtok_r(line, " \t", &rest);
    if (verb != NULL && strcmp(verb, "nodes") == 0)
    {
        send_device_change(DBT_DEVNODES_CHANGED, NULL, NULL);
        return;
    }
    uint32_t event = (verb == NULL) ? 0
        : (strcmp(verb, "arrival") == 0) ? DBT_DEVICEARRIVAL
        : (strcmp(verb, "removal") == 0) ? DBT_DEVICEREMOVECOMPLETE : 0;
    char *name = strtok_r(NULL, " \t", &rest);
    if (event == 0 || name == NULL)
        return;

    if (is_drive(name))
    {
        /* DEV_BROADCAST_VOLUME: header, dbcv_unitmask at 12, dbcv_flags at 16; 20 bytes. */
        broadcast *b = broadcast_new(20, DBT_DEVTYP_VOLUME);
        if (b == NULL)
            return;
        for (char *word = name; word != NULL; word = strtok_r(NULL, " \t", &rest))
        {
            if (is_drive(word))
                *(uint32_t *)(b->data + 12) |= 1u << (toupper((unsigned char)word[0]) - 'A');
            else if (strcmp(word, "media") == 0)
                *(uint16_t *)(b->data + 16) |= DBTF_MEDIA;
            else if (strcmp(word, "net") == 0)
                *(uint16_t *)(b->data + 16) |= DBTF_NET;
        }
        send_device_change(event, b, NULL);
        return;
    }

    /* DEV_BROADCAST_DEVICEINTERFACE_W: header, dbcc_classguid at 12, dbcc_name at 28;
       DEV_BROADCAST_PORT_W: header, dbcp_name at 12. Both end with the name and its NUL. */
    int is_interface = (strpbrk(name, "#\\") != NULL);
    size_t name_offset = is_interface ? 28 : 12;
    size_t length = strlen(name);
    broadcast *b = broadcast_new(name_offset + (length + 1) * sizeof(uint16_t),
                                 is_interface ? DBT_DEVTYP_DEVICEINTERFACE : DBT_DEVTYP_PORT);
    if (b == NULL)
        return;
    for (size_t i = 0; i < length; i++)
        ((uint16_t *)(b->data + name_offset))[i] = (unsigned char)name[i];
    if (is_interface)
    {
        const char *guid = strstr(name, "#{");
        parse_guid((guid != NULL) ? guid + 1 : NULL, b->data + 12);
    }
    send_device_change(event, b, is_interface ? b->data + 12 : NULL);
}

/* Reads the lines completed since the last call; an unfinished line waits for its end. */
static void poll_device_file(void)
{
    const char *path = getenv("GALROTRO_DEVICE_EVENTS");
    if (path == NULL || registrations == NULL)
        return;
    FILE *file = fopen(path, "rb");
    if (file == NULL)
        return;
    char *line = NULL;
    size_t capacity = 0;
    ssize_t length;
    if (fseek(file, device_file_offset, SEEK_SET) == 0)
        while ((length = getline(&line, &capacity, file)) > 0 && line[length - 1] == '\n')
        {
            device_file_offset += length;
            line[--length] = 0;
            if (length > 0 && line[length - 1] == '\r')
                line[--length] = 0;
            read_line(line);
        }
    free(line);
    fclose(file);
}

/* ---- user32 ---- */

uint16_t RegisterClassExW(const WNDCLASSEXW *wc)
{
    if (wc == NULL || wc->cbSize != sizeof(WNDCLASSEXW) || wc->lpfnWndProc == NULL
        || wc->lpszClassName == NULL)
        return 0;
    pthread_mutex_lock(&lock);
    wndclass *c = NULL;
    if (find_class(wc->lpszClassName, wc->hInstance) == NULL
        && (c = calloc(1, sizeof(wndclass))) != NULL)
    {
        c->name = wdup(wc->lpszClassName);
        c->instance = wc->hInstance;
        c->proc = wc->lpfnWndProc;
        c->next = classes;
        classes = c;
    }
    uint16_t atom = (c != NULL) ? ++last_atom : 0;
    pthread_mutex_unlock(&lock);
    return atom;
}

/* Fails while a window of the class exists. */
int UnregisterClassW(const uint16_t *name, void *instance)
{
    pthread_mutex_lock(&lock);
    wndclass *c = find_class(name, instance);
    window *w = windows;
    while (c != NULL && w != NULL && w->cls != c)
        w = w->next;
    if (c != NULL && w == NULL)
    {
        for (wndclass **p = &classes; *p != NULL; p = &(*p)->next)
            if (*p == c)
            {
                *p = c->next;
                break;
            }
        free(c->name);
        free(c);
    }
    pthread_mutex_unlock(&lock);
    return c != NULL && w == NULL;
}

/* A window of the class, owned by the calling thread. Parent, menu, position and styles are not
   served, nor the creation messages: the pump's window is a hidden top-level one that takes
   none. */
void *CreateWindowExW(uint32_t ex_style, const uint16_t *class_name, const uint16_t *window_name,
                      uint32_t style, int32_t x, int32_t y, int32_t width, int32_t height,
                      void *parent, void *menu, void *instance, void *parameter)
{
    queue *q = current_queue();
    pthread_mutex_lock(&lock);
    wndclass *c = find_class(class_name, instance);
    window *w = NULL;
    if (q != NULL && c != NULL && (w = calloc(1, sizeof(window))) != NULL)
    {
        w->cls = c;
        w->owner = q;
        w->next = windows;
        windows = w;
    }
    pthread_mutex_unlock(&lock);
    return w;
}

/* Only the owning thread may destroy a window; WM_DESTROY goes to its procedure first. */
int DestroyWindow(void *hwnd)
{
    queue *q = current_queue();
    pthread_mutex_lock(&lock);
    window *w = find_window(hwnd);
    WNDPROC proc = (w != NULL && w->owner == q) ? w->cls->proc : NULL;
    pthread_mutex_unlock(&lock);
    if (proc == NULL)
        return 0;
    proc(hwnd, WM_DESTROY, 0, 0);
    pthread_mutex_lock(&lock);
    if ((w = find_window(hwnd)) != NULL)
        window_unlink(w);
    pthread_mutex_unlock(&lock);
    return 1;
}

/* The default handling of the messages the pump's window gets: WM_CLOSE destroys the window. */
intptr_t DefWindowProcW(void *hwnd, uint32_t message, uintptr_t wparam, intptr_t lparam)
{
    if (message == WM_CLOSE)
        DestroyWindow(hwnd);
    return 0;
}

/* Returns 0 for WM_QUIT, else 1. The window and range filters are not served: the pump passes
   none. */
int GetMessageW(MSG *msg, void *hwnd, uint32_t filter_min, uint32_t filter_max)
{
    queue *q = current_queue();
    if (q == NULL)
        return -1;
    pthread_mutex_lock(&lock);
    for (;;)
    {
        entry *e = q->sent;
        if (e != NULL)
        {
            q->sent = e->next;
            WNDPROC proc = ((window *)e->msg.hwnd)->cls->proc;
            pthread_mutex_unlock(&lock);
            proc(e->msg.hwnd, e->msg.message, e->msg.wParam, e->msg.lParam);
            pthread_mutex_lock(&lock);
            entry_free(e);
            continue;
        }
        if ((e = q->posted) != NULL)
        {
            q->posted = e->next;
            *msg = e->msg;
            entry_free(e);
            pthread_mutex_unlock(&lock);
            return 1;
        }
        if (q->quit)
        {
            q->quit = 0;
            memset(msg, 0, sizeof(MSG));
            msg->message = WM_QUIT;
            msg->wParam = (uintptr_t)q->exit_code;
            pthread_mutex_unlock(&lock);
            return 0;
        }
        poll_device_file();
        if (q->sent == NULL)
        {
            struct timespec until;
            clock_gettime(CLOCK_REALTIME, &until);
            until.tv_nsec += 50 * 1000000L;
            if (until.tv_nsec >= 1000000000L)
            {
                until.tv_sec++;
                until.tv_nsec -= 1000000000L;
            }
            pthread_cond_timedwait(&q->wake, &lock, &until);
        }
    }
}

intptr_t DispatchMessageW(const MSG *msg)
{
    pthread_mutex_lock(&lock);
    window *w = find_window(msg->hwnd);
    WNDPROC proc = (w != NULL) ? w->cls->proc : NULL;
    pthread_mutex_unlock(&lock);
    return (proc != NULL) ? proc(msg->hwnd, msg->message, msg->wParam, msg->lParam) : 0;
}

int PostMessageW(void *hwnd, uint32_t message, uintptr_t wparam, intptr_t lparam)
{
    pthread_mutex_lock(&lock);
    window *w = find_window(hwnd);
    entry *e = (w != NULL) ? calloc(1, sizeof(entry)) : NULL;
    if (e != NULL)
    {
        e->msg.hwnd = hwnd;
        e->msg.message = message;
        e->msg.wParam = wparam;
        e->msg.lParam = lparam;
        append(&w->owner->posted, e);
        pthread_cond_signal(&w->owner->wake);
    }
    pthread_mutex_unlock(&lock);
    return e != NULL;
}

void PostQuitMessage(int exit_code)
{
    queue *q = current_queue();
    if (q == NULL)
        return;
    pthread_mutex_lock(&lock);
    q->quit = 1;
    q->exit_code = exit_code;
    pthread_mutex_unlock(&lock);
}

/* The same name gives the same id (0xC000 and up) for the life of the process. */
uint32_t RegisterWindowMessageW(const uint16_t *name)
{
    if (name == NULL || name[0] == 0)
        return 0;
    pthread_mutex_lock(&lock);
    message_name *m = message_names;
    while (m != NULL && !wsame(m->name, name))
        m = m->next;
    if (m == NULL && (m = calloc(1, sizeof(message_name))) != NULL)
    {
        m->name = wdup(name);
        m->id = ++last_message_id;
        m->next = message_names;
        message_names = m;
    }
    uint32_t id = (m != NULL) ? m->id : 0;
    pthread_mutex_unlock(&lock);
    return id;
}

/* A window's registration for device interface notifications (of one class, or of all with
   DEVICE_NOTIFY_ALL_INTERFACE_CLASSES). Service handles and DBT_DEVTYP_HANDLE filters are not
   served: the pump uses neither. */
void *RegisterDeviceNotificationW(void *recipient, const void *filter, uint32_t flags)
{
    if (filter == NULL || (flags & DEVICE_NOTIFY_SERVICE_HANDLE)
        || ((const uint32_t *)filter)[1] != DBT_DEVTYP_DEVICEINTERFACE)
        return NULL;
    pthread_mutex_lock(&lock);
    registration *r = (find_window(recipient) != NULL) ? calloc(1, sizeof(registration)) : NULL;
    if (r != NULL)
    {
        if (registrations == NULL)
        {
            /* Nobody has listened so far: the device file is read from its current end. */
            struct stat s;
            const char *path = getenv("GALROTRO_DEVICE_EVENTS");
            device_file_offset = (path != NULL && stat(path, &s) == 0) ? (long)s.st_size : 0;
        }
        r->recipient = recipient;
        r->flags = flags;
        memcpy(r->class_guid, (const uint8_t *)filter + 12, 16);
        r->next = registrations;
        registrations = r;
    }
    pthread_mutex_unlock(&lock);
    return r;
}

int UnregisterDeviceNotification(void *handle)
{
    pthread_mutex_lock(&lock);
    registration **p = &registrations;
    while (*p != NULL && *p != handle)
        p = &(*p)->next;
    registration *r = *p;
    if (r != NULL)
    {
        *p = r->next;
        free(r);
    }
    pthread_mutex_unlock(&lock);
    return r != NULL;
}
