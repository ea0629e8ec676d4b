/*
 * Stand-in for Windows' kernel32.dll (built as libkernel32.so, which Mono loads for
 * "kernel32.dll"), with only what OperatingSystemMessagePump calls at run time: events,
 * threads, waiting on either, CloseHandle, and GetModuleHandleW(NULL).
 *
 * A handle is an object with a signalled state: an event is signalled by SetEvent, a thread
 * when its start function returns. Both are freed when their last holder lets go (a running
 * thread holds its own object).
 */
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

#define INFINITE 0xFFFFFFFFu
#define WAIT_OBJECT_0 0x00000000u
#define WAIT_TIMEOUT 0x00000102u
#define WAIT_FAILED 0xFFFFFFFFu

typedef uint32_t (*THREAD_START)(void *);

typedef struct object
{
    pthread_mutex_t lock;
    pthread_cond_t changed;
    int manual_reset;
    int signalled;
    int holders;
    THREAD_START start;
    void *parameter;
} object;

static object *object_new(int manual_reset, int signalled, int holders)
{
    object *o = calloc(1, sizeof(object));
    if (o == NULL)
        return NULL;
    pthread_mutex_init(&o->lock, NULL);
    pthread_cond_init(&o->changed, NULL);
    o->manual_reset = manual_reset;
    o->signalled = signalled;
    o->holders = holders;
    return o;
}

static void object_release(object *o)
{
    pthread_mutex_lock(&o->lock);
    int left = --o->holders;
    pthread_mutex_unlock(&o->lock);
    if (left == 0)
    {
        pthread_cond_destroy(&o->changed);
        pthread_mutex_destroy(&o->lock);
        free(o);
    }
}

/* Named events (shared between processes) are not served: the pump passes no name. */
void *CreateEventW(void *attributes, int manual_reset, int initial_state, const uint16_t *name)
{
    if (name != NULL)
        return NULL;
    return object_new(manual_reset, initial_state, 1);
}

int SetEvent(void *handle)
{
    object *o = handle;
    pthread_mutex_lock(&o->lock);
    o->signalled = 1;
    pthread_cond_broadcast(&o->changed);
    pthread_mutex_unlock(&o->lock);
    return 1;
}

int ResetEvent(void *handle)
{
    object *o = handle;
    pthread_mutex_lock(&o->lock);
    o->signalled = 0;
    pthread_mutex_unlock(&o->lock);
    return 1;
}

/* An auto-reset event is reset by the wait it ends. */
uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
    object *o = handle;
    struct timespec until;
    clock_gettime(CLOCK_REALTIME, &until);
    until.tv_sec += milliseconds / 1000;
    until.tv_nsec += (long)(milliseconds % 1000) * 1000000L;
    if (until.tv_nsec >= 1000000000L)
    {
        until.tv_sec++;
        until.tv_nsec -= 1000000000L;
    }

    uint32_t result = WAIT_OBJECT_0;
    pthread_mutex_lock(&o->lock);
    while (!o->signalled)
    {
        int rc = (milliseconds == INFINITE)
            ? pthread_cond_wait(&o->changed, &o->lock)
            : pthread_cond_timedwait(&o->changed, &o->lock, &until);
        if (rc == ETIMEDOUT)
        {
            result = WAIT_TIMEOUT;
            break;
        }
    }
    if (result == WAIT_OBJECT_0 && !o->manual_reset)
        o->signalled = 0;
    pthread_mutex_unlock(&o->lock);
    return result;
}

int CloseHandle(void *handle)
{
    if (handle == NULL)
        return 0;
    object_release(handle);
    return 1;
}

static void *thread_main(void *argument)
{
    object *o = argument;
    o->start(o->parameter);
    SetEvent(o);
    object_release(o);
    return NULL;
}

/* Attributes, stack size, creation flags and the thread id are not served: the pump passes
   none. */
void *CreateThread(void *attributes, size_t stack_size, THREAD_START start, void *parameter,
                   uint32_t flags, uint32_t *thread_id)
{
    pthread_t thread;
    object *o = object_new(1, 0, 2);
    if (o == NULL)
        return NULL;
    o->start = start;
    o->parameter = parameter;
    if (pthread_create(&thread, NULL, thread_main, o) != 0)
    {
        object_release(o);
        object_release(o);
        return NULL;
    }
    pthread_detach(thread);
    return o;
}

/* The module of the running program; other module names are not served (the pump asks for
   its own, with NULL). */
void *GetModuleHandleW(const uint16_t *name)
{
    return (name == NULL) ? dlopen(NULL, RTLD_LAZY) : NULL;
}
