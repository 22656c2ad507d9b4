/*
 * Stand-in for the Windows system libraries (kernel32.dll, user32.dll, advapi32.dll) that the
 * bridge imports. Telsalin.dll.config maps those imports here under Mono; this file does their
 * work on Linux for the functions that the code calls. It is not part of the product.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <semaphore.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <time.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((void *)(long)-1)
#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 0x102u
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu
#define CREATE_NEW 1u
#define CREATE_ALWAYS 2u
#define OPEN_EXISTING 3u
#define OPEN_ALWAYS 4u
#define TRUNCATE_EXISTING 5u
#define FILE_FLAG_DELETE_ON_CLOSE 0x04000000u
#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u

enum kind { K_FILE = 1, K_SEMAPHORE = 2 };

typedef struct handle {
    int kind;
    int fd;
    char *delete_on_close;
    sem_t sem;
    int max;
} handle;

/* The process heap lies below 4 GB, since the bridge keeps addresses from it in 32-bit ints. */
#define HEAP_BASE ((void *)0x30000000L)
#define HEAP_SIZE (64L << 20)
#define HEAP_ZERO_MEMORY 8u

typedef struct block {
    size_t size;
    struct block *next;
} block;

static char *heap_top, *heap_end;
static block *heap_free;
static pthread_mutex_t heap_lock = PTHREAD_MUTEX_INITIALIZER;

void *GetProcessHeap(void) {
    pthread_mutex_lock(&heap_lock);
    if (heap_top == NULL) {
        void *m = mmap(HEAP_BASE, HEAP_SIZE, PROT_READ | PROT_WRITE,
                       MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
        if (m != MAP_FAILED) {
            heap_top = m;
            heap_end = heap_top + HEAP_SIZE;
        }
    }
    pthread_mutex_unlock(&heap_lock);
    return heap_top ? HEAP_BASE : NULL;
}

void *HeapAlloc(void *heap, unsigned int flags, unsigned int bytes) {
    size_t size = ((size_t)bytes + 15) & ~(size_t)15;
    block *b = NULL, **pp;
    if (heap == NULL)
        return NULL;
    pthread_mutex_lock(&heap_lock);
    for (pp = &heap_free; *pp; pp = &(*pp)->next)
        if ((*pp)->size >= size) {
            b = *pp;
            *pp = b->next;
            break;
        }
    if (b == NULL && heap_top + sizeof(block) + size <= heap_end) {
        b = (block *)heap_top;
        b->size = size;
        heap_top += sizeof(block) + size;
    }
    pthread_mutex_unlock(&heap_lock);
    if (b == NULL)
        return NULL;
    if (flags & HEAP_ZERO_MEMORY)
        memset(b + 1, 0, b->size);
    return b + 1;
}

int HeapFree(void *heap, unsigned int flags, void *p) {
    block *b = (block *)p - 1;
    if (p == NULL)
        return 0;
    pthread_mutex_lock(&heap_lock);
    b->next = heap_free;
    heap_free = b;
    pthread_mutex_unlock(&heap_lock);
    return 1;
}

unsigned int GetCurrentThreadId(void) { return (unsigned int)syscall(SYS_gettid); }

void Sleep(unsigned int ms) { usleep(ms * 1000u); }

int InterlockedExchange(int *target, int value) { return __atomic_exchange_n(target, value, __ATOMIC_SEQ_CST); }

/* The C runtime's DLL entry: here the C runtime is the C library, which the loader has already
 * set up for the process, so every call (attach or detach) has nothing left to run and succeeds. */
int _DllMainCRTStartup(void *instance, unsigned int reason, void *reserved) { return 1; }

void *LoadLibraryA(const char *name) { return dlopen(name, RTLD_NOW | RTLD_GLOBAL); }

void *CreateFileA(const char *name, unsigned int access, unsigned int share, void *sa,
                  unsigned int disposition, unsigned int flags, void *tmpl) {
    int o = (access & GENERIC_WRITE) ? ((access & GENERIC_READ) ? O_RDWR : O_WRONLY) : O_RDONLY;
    switch (disposition) {
    case CREATE_NEW: o |= O_CREAT | O_EXCL; break;
    case CREATE_ALWAYS: o |= O_CREAT | O_TRUNC; break;
    case OPEN_ALWAYS: o |= O_CREAT; break;
    case TRUNCATE_EXISTING: o |= O_TRUNC; break;
    }
    int fd = open(name, o, 0644);
    if (fd < 0)
        return INVALID_HANDLE_VALUE;
    handle *h = calloc(1, sizeof *h);
    h->kind = K_FILE;
    h->fd = fd;
    if (flags & FILE_FLAG_DELETE_ON_CLOSE)
        h->delete_on_close = strdup(name);
    return h;
}

int CopyFileA(const char *src, const char *dst, int fail_if_exists) {
    char buf[65536];
    ssize_t n;
    int in = open(src, O_RDONLY);
    if (in < 0)
        return 0;
    int out = open(dst, O_WRONLY | O_CREAT | (fail_if_exists ? O_EXCL : O_TRUNC), 0755);
    if (out < 0) {
        close(in);
        return 0;
    }
    while ((n = read(in, buf, sizeof buf)) > 0)
        if (write(out, buf, (size_t)n) != n) {
            n = -1;
            break;
        }
    close(in);
    close(out);
    return n == 0;
}

int DeleteFileA(const char *name) { return unlink(name) == 0; }

/* msvcrt's _searchenv (the C library has none; Telsalin.dll.config maps this one function here):
   the file in the current directory, else in each folder of the environment variable var; its
   full path in out (of _MAX_PATH bytes), or "" when it is nowhere. */
void _searchenv(const char *file, const char *var, char *out) {
    char full[PATH_MAX];
    const char *p = getenv(var);
    if (realpath(file, full) != NULL) {
        snprintf(out, 260, "%.259s", full);
        return;
    }
    while (p != NULL && *p) {
        size_t n = strcspn(p, ":");
        snprintf(out, 260, "%.*s/%s", (int)n, p, file);
        if (n > 0 && access(out, F_OK) == 0)
            return;
        p += n + (p[n] != 0);
    }
    out[0] = 0;
}

/* Not imported by the bridge: the interpreter stand-in makes the semaphores of its ThreadMaps. */
void *CreateSemaphoreA(void *sa, int initial, int max, const char *name) {
    handle *h = calloc(1, sizeof *h);
    h->kind = K_SEMAPHORE;
    h->max = max;
    sem_init(&h->sem, 0, (unsigned int)initial);
    return h;
}

int ReleaseSemaphore(void *p, int count, int *previous) {
    handle *h = p;
    int v = 0;
    if (h == NULL || h->kind != K_SEMAPHORE || count <= 0)
        return 0;
    sem_getvalue(&h->sem, &v);
    if (previous)
        *previous = v;
    if (v + count > h->max)
        return 0;
    while (count-- > 0)
        sem_post(&h->sem);
    return 1;
}

unsigned int WaitForSingleObject(void *p, unsigned int ms) {
    handle *h = p;
    if (h == NULL || h->kind != K_SEMAPHORE)
        return WAIT_FAILED;
    if (ms == INFINITE) {
        while (sem_wait(&h->sem) != 0)
            if (errno != EINTR)
                return WAIT_FAILED;
        return WAIT_OBJECT_0;
    }
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    t.tv_sec += ms / 1000;
    t.tv_nsec += (long)(ms % 1000) * 1000000L;
    if (t.tv_nsec >= 1000000000L) {
        t.tv_sec++;
        t.tv_nsec -= 1000000000L;
    }
    while (sem_timedwait(&h->sem, &t) != 0)
        if (errno != EINTR)
            return errno == ETIMEDOUT ? WAIT_TIMEOUT : WAIT_FAILED;
    return WAIT_OBJECT_0;
}

int CloseHandle(void *p) {
    handle *h = p;
    if (h == NULL || h == INVALID_HANDLE_VALUE)
        return 0;
    if (h->kind == K_FILE) {
        close(h->fd);
        if (h->delete_on_close) {
            unlink(h->delete_on_close);
            free(h->delete_on_close);
        }
    } else if (h->kind == K_SEMAPHORE)
        sem_destroy(&h->sem);
    free(h);
    return 1;
}

/* Linux threads have no message queue: the message reaches a thread of this process as a
 * wake-up that it may ignore, and fails for a thread that does not exist. */
int PostThreadMessageA(unsigned int thread, unsigned int msg, unsigned int wparam, int lparam) {
    char path[64];
    struct stat st;
    snprintf(path, sizeof path, "/proc/self/task/%u", thread);
    return stat(path, &st) == 0;
}

/* advapi32's registry, read from a settings store on disk: the folder that the environment
 * variable TELSALIN_REGISTRY names holds one folder per predefined root (HKEY_LOCAL_MACHINE, ...),
 * a key is a folder under it (its path with '/' for '\'), and a value is a file in the key's
 * folder holding the value's string (REG_SZ). Without the variable no key exists. */
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define REG_SZ 1u

typedef struct key {
    int kind;
    char path[4096];
} key;

enum { K_KEY = 3 };

static const char *const roots[] = {"HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE",
                                    "HKEY_USERS", "HKEY_PERFORMANCE_DATA", "HKEY_CURRENT_CONFIG"};

/* The root's index for a predefined key (0x80000000 + n, sign-extended or not), else -1. */
static int root_of(void *k) {
    unsigned long v = (unsigned long)k;
    if ((v >> 32 == 0 || v >> 32 == 0xFFFFFFFFul) && (unsigned int)v >= 0x80000000u &&
        (unsigned int)v < 0x80000000u + sizeof roots / sizeof *roots)
        return (int)((unsigned int)v - 0x80000000u);
    return -1;
}

/* The folder of an open key or of a predefined root. */
static const char *key_path(void *k, char *buf, size_t size) {
    const char *store = getenv("TELSALIN_REGISTRY");
    int r = root_of(k);
    if (r >= 0) {
        if (store == NULL)
            return NULL;
        snprintf(buf, size, "%s/%s", store, roots[r]);
        return buf;
    }
    return k != NULL && ((key *)k)->kind == K_KEY ? ((key *)k)->path : NULL;
}

int RegOpenKeyExA(void *parent, const char *sub, unsigned int options, unsigned int sam, void **result) {
    char buf[4096];
    struct stat st;
    const char *dir = key_path(parent, buf, sizeof buf);
    if (dir == NULL)
        return root_of(parent) >= 0 ? ERROR_FILE_NOT_FOUND : ERROR_INVALID_HANDLE;
    key *k = calloc(1, sizeof *k);
    k->kind = K_KEY;
    snprintf(k->path, sizeof k->path, "%s/%s", dir, sub ? sub : "");
    for (char *c = k->path; *c; c++)
        if (*c == '\\')
            *c = '/';
    if (stat(k->path, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(k);
        return ERROR_FILE_NOT_FOUND;
    }
    *result = k;
    return 0;
}

int RegQueryValueExA(void *k, const char *name, unsigned int *reserved, unsigned int *type,
                     unsigned char *data, unsigned int *size) {
    char buf[4096], file[8192];
    struct stat st;
    const char *dir = key_path(k, buf, sizeof buf);
    if (dir == NULL)
        return ERROR_INVALID_HANDLE;
    snprintf(file, sizeof file, "%s/%s", dir, name ? name : "");
    int fd = open(file, O_RDONLY);
    if (fd < 0 || fstat(fd, &st) != 0 || !S_ISREG(st.st_mode)) {
        if (fd >= 0)
            close(fd);
        return ERROR_FILE_NOT_FOUND;
    }
    unsigned int need = (unsigned int)st.st_size + 1, have = size ? *size : 0;
    int rc = 0;
    if (type)
        *type = REG_SZ;
    if (data != NULL && have < need)
        rc = ERROR_MORE_DATA;
    else if (data != NULL) {
        ssize_t n = read(fd, data, (size_t)st.st_size);
        data[n > 0 ? n : 0] = 0;
        need = (unsigned int)(n > 0 ? n : 0) + 1;
    }
    if (size)
        *size = need;
    close(fd);
    return rc;
}

int RegCloseKey(void *k) {
    if (root_of(k) >= 0)
        return 0;
    if (k == NULL || ((key *)k)->kind != K_KEY)
        return ERROR_INVALID_HANDLE;
    free(k);
    return 0;
}
