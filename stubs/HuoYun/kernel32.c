/* kernel32.c: stand-in for the three functions of Windows' kernel32.dll that THuoYunManager
 * calls (LoadLibraryExW, GetProcAddress, FreeLibrary), written for this project so that its
 * DllImport("kernel32.dll") finds them on Linux. HuoYun.targets builds it with gcc as
 * kernel32.dll (an ELF shared object) beside the assemblies. A handle is a small integer,
 * as the caller keeps it in an Int32; errors are left in errno, where .NET reads the last
 * error on Unix. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <stdlib.h>
#include <uchar.h>

#define MAX_LIBS 64
static void *libs[MAX_LIBS + 1]; /* handle h is libs[h]; 0 is no handle */
static int refs[MAX_LIBS + 1];
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;

/* UTF-16 (as .NET passes LPWStr) to a new UTF-8 string */
static char *utf8(const char16_t *s) {
  size_t n = 0;
  while (s[n]) n++;
  char *r = malloc(3 * n + 1), *d = r;
  if (!r) return NULL;
  for (size_t i = 0; i < n; i++) {
    unsigned long c = s[i];
    if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
      c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
    if (c < 0x80) *d++ = (char)c;
    else if (c < 0x800) *d++ = (char)(0xC0 | c >> 6);
    else if (c < 0x10000) *d++ = (char)(0xE0 | c >> 12);
    else { *d++ = (char)(0xF0 | c >> 18); *d++ = (char)(0x80 | (c >> 12 & 0x3F)); }
    if (c >= 0x800) *d++ = (char)(0x80 | (c >> 6 & 0x3F));
    if (c >= 0x80) *d++ = (char)(0x80 | (c & 0x3F));
  }
  *d = 0;
  return r;
}

int LoadLibraryExW(const char16_t *path, int file, unsigned flags) {
  (void)file; (void)flags;
  char *p = path ? utf8(path) : NULL;
  if (!p) { errno = EINVAL; return 0; }
  void *lib = dlopen(p, RTLD_NOW | RTLD_LOCAL);
  free(p);
  if (!lib) { errno = ENOENT; return 0; }
  pthread_mutex_lock(&mu);
  int h = 0;
  for (int i = 1; i <= MAX_LIBS && !h; i++) if (libs[i] == lib) h = i; /* loaded before */
  for (int i = 1; i <= MAX_LIBS && !h; i++) if (!libs[i]) libs[h = i] = lib;
  if (h) refs[h]++;
  pthread_mutex_unlock(&mu);
  if (!h) { dlclose(lib); errno = EMFILE; }
  return h;
}

void *GetProcAddress(int h, const char *name) {
  pthread_mutex_lock(&mu);
  void *lib = h > 0 && h <= MAX_LIBS ? libs[h] : NULL;
  pthread_mutex_unlock(&mu);
  void *f = lib && name ? dlsym(lib, name) : NULL;
  if (!f) errno = lib ? ENOENT : EINVAL;
  return f;
}

int FreeLibrary(int h) {
  pthread_mutex_lock(&mu);
  void *lib = h > 0 && h <= MAX_LIBS ? libs[h] : NULL;
  if (lib && --refs[h] == 0) libs[h] = NULL;
  pthread_mutex_unlock(&mu);
  if (!lib) { errno = EINVAL; return 0; }
  return dlclose(lib) == 0;
}
