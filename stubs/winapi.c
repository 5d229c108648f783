/*
 * Stand-in for the Windows API and the C runtime functions that XPSUI's running jobs call
 * (Module1's DllImport("...") functions, mapped here by XPSUI.dll.config), and for the one
 * call a host makes to give its window a window procedure (SetWindowLongPtrW).
 * Everything happens within one process: named events on pthreads, named file mappings as
 * zeroed memory blocks, and a table from window handle to window procedure for SendMessageW.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef uint16_t WCHAR;
typedef int64_t (*WNDPROC)(void *, uint32_t, uint64_t, int64_t);

#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 0x102u
#define INFINITE 0xFFFFFFFFu
#define GWLP_WNDPROC (-4)
#define ERROR_FILE_NOT_FOUND 2u
#define ERROR_ALREADY_EXISTS 183u

enum kind { EVENT, MAPPING };

struct object {
	enum kind kind;
	WCHAR *name;
	int refs;
	int manual, signaled;
	pthread_cond_t cond;
	size_t size;
	unsigned char *data;
	struct object *next;
};

struct window {
	void *hwnd;
	WNDPROC proc;
	struct window *next;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct object *objects;
static struct window *windows;
static __thread uint32_t last_error;
static void (*unload_handler)(void *, void *);

static int same_name(const WCHAR *a, const WCHAR *b)
{
	while (*a && *a == *b) {
		a++;
		b++;
	}
	return *a == *b;
}

static WCHAR *copy_name(const WCHAR *name)
{
	size_t n = 0;
	while (name[n])
		n++;
	WCHAR *copy = malloc((n + 1) * sizeof(WCHAR));
	memcpy(copy, name, (n + 1) * sizeof(WCHAR));
	return copy;
}

/* Finds the named object of that kind and takes a reference to it; lock held. */
static struct object *find(enum kind kind, const WCHAR *name)
{
	for (struct object *o = objects; o; o = o->next)
		if (o->kind == kind && name && o->name && same_name(o->name, name)) {
			o->refs++;
			return o;
		}
	return NULL;
}

static struct object *add(enum kind kind, const WCHAR *name)
{
	struct object *o = calloc(1, sizeof *o);
	o->kind = kind;
	o->name = name ? copy_name(name) : NULL;
	o->refs = 1;
	o->next = objects;
	objects = o;
	return o;
}

/* Drops a reference; the last one removes the object; lock held. */
static void release(struct object *o)
{
	if (--o->refs > 0)
		return;
	for (struct object **p = &objects; *p; p = &(*p)->next)
		if (*p == o) {
			*p = o->next;
			break;
		}
	if (o->kind == EVENT)
		pthread_cond_destroy(&o->cond);
	free(o->data);
	free(o->name);
	free(o);
}

void *CreateEventW(void *attributes, int manual_reset, int initial_state, const WCHAR *name)
{
	pthread_mutex_lock(&lock);
	struct object *o = find(EVENT, name);
	last_error = o ? ERROR_ALREADY_EXISTS : 0;
	if (!o) {
		o = add(EVENT, name);
		o->manual = manual_reset;
		o->signaled = initial_state;
		pthread_cond_init(&o->cond, NULL);
	}
	pthread_mutex_unlock(&lock);
	return o;
}

static struct object *open_named(enum kind kind, const WCHAR *name)
{
	pthread_mutex_lock(&lock);
	struct object *o = find(kind, name);
	last_error = o ? 0 : ERROR_FILE_NOT_FOUND;
	pthread_mutex_unlock(&lock);
	return o;
}

void *OpenEventW(uint32_t access, int inherit, const WCHAR *name)
{
	return open_named(EVENT, name);
}

int SetEvent(struct object *o)
{
	pthread_mutex_lock(&lock);
	o->signaled = 1;
	pthread_cond_broadcast(&o->cond);
	pthread_mutex_unlock(&lock);
	return 1;
}

uint32_t WaitForSingleObject(struct object *o, uint32_t milliseconds)
{
	struct timespec until;
	clock_gettime(CLOCK_REALTIME, &until);
	until.tv_sec += milliseconds / 1000;
	until.tv_nsec += (long)(milliseconds % 1000) * 1000000;
	if (until.tv_nsec >= 1000000000) {
		until.tv_sec++;
		until.tv_nsec -= 1000000000;
	}
	pthread_mutex_lock(&lock);
	int timed_out = 0;
	while (!o->signaled && !timed_out)
		if (milliseconds == INFINITE)
			pthread_cond_wait(&o->cond, &lock);
		else
			timed_out = pthread_cond_timedwait(&o->cond, &lock, &until) == ETIMEDOUT;
	int signaled = o->signaled;
	if (signaled && !o->manual)
		o->signaled = 0;
	pthread_mutex_unlock(&lock);
	return signaled ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
}

int CloseHandle(struct object *o)
{
	pthread_mutex_lock(&lock);
	release(o);
	pthread_mutex_unlock(&lock);
	return 1;
}

void *CreateFileMappingW(void *file, void *attributes, uint32_t protect, uint32_t size_high, uint32_t size_low,
	const WCHAR *name)
{
	pthread_mutex_lock(&lock);
	struct object *o = find(MAPPING, name);
	last_error = o ? ERROR_ALREADY_EXISTS : 0;
	if (!o) {
		o = add(MAPPING, name);
		o->size = ((size_t)size_high << 32) | size_low;
		o->data = calloc(1, o->size);
	}
	pthread_mutex_unlock(&lock);
	return o;
}

void *OpenFileMappingW(uint32_t access, int inherit, const WCHAR *name)
{
	return open_named(MAPPING, name);
}

/* A view holds a reference to its mapping, as on Windows, until it is unmapped. */
void *MapViewOfFile(struct object *o, uint32_t access, uint32_t offset_high, uint32_t offset_low, uint64_t bytes)
{
	pthread_mutex_lock(&lock);
	o->refs++;
	pthread_mutex_unlock(&lock);
	return o->data + (((size_t)offset_high << 32) | offset_low);
}

/* The block is the mapping itself: there is no file behind it to write to. */
int FlushViewOfFile(void *view, uint64_t bytes)
{
	return view != NULL;
}

int UnmapViewOfFile(void *view)
{
	pthread_mutex_lock(&lock);
	struct object *o = objects;
	while (o && !(o->kind == MAPPING && (unsigned char *)view >= o->data && (unsigned char *)view < o->data + o->size))
		o = o->next;
	if (o)
		release(o);
	pthread_mutex_unlock(&lock);
	return o != NULL;
}

uint32_t GetLastError(void)
{
	return last_error;
}

intptr_t SetWindowLongPtrW(void *hwnd, int index, intptr_t value)
{
	if (index != GWLP_WNDPROC)
		return 0;
	pthread_mutex_lock(&lock);
	struct window *w = windows;
	while (w && w->hwnd != hwnd)
		w = w->next;
	if (!w) {
		w = calloc(1, sizeof *w);
		w->hwnd = hwnd;
		w->next = windows;
		windows = w;
	}
	WNDPROC previous = w->proc;
	w->proc = (WNDPROC)value;
	pthread_mutex_unlock(&lock);
	return (intptr_t)previous;
}

int64_t SendMessageW(void *hwnd, uint32_t msg, uint64_t wparam, int64_t lparam)
{
	pthread_mutex_lock(&lock);
	struct window *w = windows;
	while (w && w->hwnd != hwnd)
		w = w->next;
	WNDPROC proc = w ? w->proc : NULL;
	pthread_mutex_unlock(&lock);
	return proc ? proc(hwnd, msg, wparam, lparam) : 0;
}

int strcpy_s(char *dest, size_t size, const char *src)
{
	if (!dest || size == 0)
		return EINVAL;
	if (!src) {
		dest[0] = 0;
		return EINVAL;
	}
	if (strlen(src) >= size) {
		dest[0] = 0;
		return ERANGE;
	}
	strcpy(dest, src);
	return 0;
}

/* The C runtime's registration of the module's unload handler: kept until the module unloads. */
void RegisterModuleUninitializer(void (*handler)(void *, void *))
{
	unload_handler = handler;
}

/* The C runtime's exit processing without ending the process. */
void _cexit(void)
{
	fflush(NULL);
}
