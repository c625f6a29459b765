/* MatchDll.c: stand-in for MatchDll.dll, the matching library of the HuoYun translation-memory
 * client (火云译客), written for this project: the real client and its servers cannot be had.
 * It keeps a small translation memory in memory, for the life of the process, behind every
 * function THuoYunManager loads. Strings come as UTF-16 (.NET's LPWStr, char16_t); answers are
 * UTF-16 JSON written into the caller's StringBuilder (OUT_CAP chars with the NUL); bool is a
 * 4-byte int. HuoYun.targets builds it with gcc as HuoYun/MatchDll/MatchDll.dll. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <uchar.h>

#define OUT_CAP 1048576

typedef char16_t U;
typedef struct { U *src, *tgt; size_t len; } Entry;
typedef struct { int type, src, tgt; U *name; Entry *e; size_t n, cap; } Lib;

static Lib *libs; /* library id i is libs[i - 1] */
static int nlibs;
static int session; /* Initial's handle points here */
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;

static size_t ulen(const U *s) { size_t n = 0; if (s) while (s[n]) n++; return n; }
static U *udup(const U *s, size_t n) {
  U *d = malloc((n + 1) * sizeof *d);
  if (d) { if (n) memcpy(d, s, n * sizeof *d); d[n] = 0; }
  return d;
}
static Lib *find(void *h, int id) { return h == &session && id > 0 && id <= nlibs ? &libs[id - 1] : NULL; }

/* is id in a list such as "98,99,199"? */
static int listed(const U *ids, int id) {
  while (ids && *ids) {
    if (*ids < '0' || *ids > '9') { ids++; continue; }
    long v = 0;
    while (*ids >= '0' && *ids <= '9') v = v * 10 + (*ids++ - '0');
    if (v == id) return 1;
  }
  return 0;
}

/* ---- JSON reading: the [{"src":..,"tgt":..}] array of BatchAddCorpus ---- */
static void ws(const U **s) { while (**s == ' ' || **s == '\t' || **s == '\n' || **s == '\r') (*s)++; }
static int hex4(const U *s) {
  int v = 0;
  for (int i = 0; i < 4; i++, s++) {
    int d = *s >= '0' && *s <= '9' ? *s - '0' : *s >= 'a' && *s <= 'f' ? *s - 'a' + 10
          : *s >= 'A' && *s <= 'F' ? *s - 'A' + 10 : -1;
    if (d < 0) return -1;
    v = v * 16 + d;
  }
  return v;
}
/* a string (null reads as "") at *ps into a new buffer; NULL on bad input */
static U *jstr(const U **ps, size_t *len) {
  const U *s = *ps;
  if (s[0] == 'n' && s[1] == 'u' && s[2] == 'l' && s[3] == 'l') { *ps = s + 4; *len = 0; return udup(s, 0); }
  if (*s++ != '"') return NULL;
  size_t n = 0;
  while (s[n] && s[n] != '"') n += s[n] == '\\' && s[n + 1] ? 2 : 1;
  U *d = s[n] ? malloc((n + 1) * sizeof *d) : NULL;
  size_t k = 0;
  while (d && *s != '"') {
    U c = *s++;
    if (c == '\\') switch (c = *s++) {
      case '"': case '\\': case '/': break;
      case 'b': c = '\b'; break;
      case 'f': c = '\f'; break;
      case 'n': c = '\n'; break;
      case 'r': c = '\r'; break;
      case 't': c = '\t'; break;
      case 'u': { int v = hex4(s); if (v < 0) goto bad; c = (U)v; s += 4; break; }
      default: goto bad;
    }
    d[k++] = c;
  }
  if (!d) return NULL;
  d[k] = 0; *len = k; *ps = s + 1;
  return d;
bad:
  free(d);
  return NULL;
}
static int add(Lib *l, U *src, U *tgt, size_t len) {
  if (l->n == l->cap) {
    size_t cap = l->cap ? 2 * l->cap : 16;
    Entry *e = realloc(l->e, cap * sizeof *e);
    if (!e) return 0;
    l->e = e; l->cap = cap;
  }
  l->e[l->n++] = (Entry){src, tgt, len};
  return 1;
}
static int is(const U *k, const char *a) { while (*a && *k == (U)*a) k++, a++; return !*a && !*k; }
static int parse_pairs(Lib *l, const U *s) {
  ws(&s);
  if (*s++ != '[') return 0;
  ws(&s);
  if (*s == ']') return 1;
  for (;;) {
    U *src = NULL, *tgt = NULL, *key = NULL, *v;
    size_t slen = 0, n;
    ws(&s);
    if (*s++ != '{') return 0;
    ws(&s);
    if (*s == '}') s++;
    else for (;;) {
      if (!(key = jstr(&s, &n))) goto bad;
      ws(&s);
      if (*s++ != ':') goto bad;
      ws(&s);
      if (!(v = jstr(&s, &n))) goto bad;
      if (is(key, "src")) { free(src); src = v; slen = n; }
      else if (is(key, "tgt")) { free(tgt); tgt = v; }
      else free(v);
      free(key); key = NULL;
      ws(&s);
      if (*s == ',') { s++; ws(&s); continue; }
      if (*s++ == '}') break;
      goto bad;
    }
    if (slen && (tgt || (tgt = udup(s, 0))) && add(l, src, tgt, slen)) src = tgt = NULL;
    free(src); free(tgt);
    ws(&s);
    if (*s == ',') { s++; continue; }
    return *s == ']';
  bad:
    free(key); free(src); free(tgt);
    return 0;
  }
}

/* ---- JSON writing; an item that would overflow the buffer is dropped whole ---- */
typedef struct { U *p; size_t n, lim; int full; } Out;
static void put(Out *o, U c) { if (o->n < o->lim) o->p[o->n] = c; o->n++; }
static void puta(Out *o, const char *s) { while (*s) put(o, (U)*s++); }
static void putn(Out *o, long v) { char b[24]; snprintf(b, sizeof b, "%ld", v); puta(o, b); }
static void puts16(Out *o, const U *s) {
  put(o, '"');
  for (; *s; s++) {
    U c = *s;
    if (c == '"' || c == '\\') { put(o, '\\'); put(o, c); }
    else if (c == '\n') puta(o, "\\n");
    else if (c == '\r') puta(o, "\\r");
    else if (c == '\t') puta(o, "\\t");
    else if (c < 0x20) { char b[8]; snprintf(b, sizeof b, "\\u%04x", c); puta(o, b); }
    else put(o, c);
  }
  put(o, '"');
}
static int begin(Out *o, size_t *mark) {
  *mark = o->n;
  if (!o->full && o->p[*mark - 1] != '[') put(o, ',');
  return !o->full;
}
static void end(Out *o, size_t mark) { if (o->n > o->lim) { o->n = mark; o->full = 1; } }
static int finish(Out *o, const char *close) {
  o->lim = OUT_CAP - 1;
  puta(o, close);
  o->p[o->n] = 0;
  return 1;
}

/* similarity in percent (1 - edit distance / longer length); -1 when below floor */
static int similarity(const U *a, size_t n, const U *b, size_t m, int floor) {
  size_t mx = n > m ? n : m, diff = n > m ? n - m : m - n;
  if (!mx || (floor > 0 && (mx - diff) * 100 < (size_t)floor * mx)) return -1;
  size_t *row = malloc((m + 1) * sizeof *row);
  if (!row) return -1;
  for (size_t j = 0; j <= m; j++) row[j] = j;
  for (size_t i = 1; i <= n; i++) {
    size_t diag = row[0];
    row[0] = i;
    for (size_t j = 1; j <= m; j++) {
      size_t up = row[j], best = diag + (a[i - 1] != b[j - 1]);
      if (up + 1 < best) best = up + 1;
      if (row[j - 1] + 1 < best) best = row[j - 1] + 1;
      row[j] = best; diag = up;
    }
  }
  size_t d = row[m];
  free(row);
  return (int)((mx - d) * 100 / mx);
}
static int contains(const U *text, size_t n, const U *w, size_t m) {
  for (size_t i = 0; m && i + m <= n; i++)
    if (!memcmp(text + i, w, m * sizeof *w)) return 1;
  return 0;
}

/* ---- the functions THuoYunManager loads ---- */
void *Initial(const U *dir_path) { (void)dir_path; return &session; }

int Login(void *h, const U *user, const U *password) {
  (void)password;
  return h == &session && user && user[0];
}

int AddLib(void *h, const U *name, int type, int src_lang, int tgt_lang, const U *category, const U *explain) {
  (void)category; (void)explain;
  if (h != &session || !name || !name[0]) return 0;
  pthread_mutex_lock(&mu);
  int id = 0;
  Lib *l = realloc(libs, (nlibs + 1) * sizeof *l);
  if (l) {
    libs = l;
    libs[nlibs] = (Lib){type, src_lang, tgt_lang, udup(name, ulen(name)), NULL, 0, 0};
    if (libs[nlibs].name) id = ++nlibs;
  }
  pthread_mutex_unlock(&mu);
  return id;
}

int BatchAddCorpus(void *h, int lib_id, int type, const U *text) {
  (void)type;
  pthread_mutex_lock(&mu);
  Lib *l = find(h, lib_id);
  size_t n0 = l ? l->n : 0;
  int ok = l && text && parse_pairs(l, text);
  for (; l && !ok && l->n > n0; l->n--) free(l->e[l->n - 1].src), free(l->e[l->n - 1].tgt);
  pthread_mutex_unlock(&mu);
  return ok;
}

int GeneralMatch(void *h, const U *term_libs, const U *corpus_libs, const U *text, int src_lang,
                 int tgt_lang, int match_rate, int match_pattern, U *ret_data) {
  if (h != &session || !ret_data) return 0;
  pthread_mutex_lock(&mu);
  Out o = {ret_data, 0, OUT_CAP - 16, 0};
  size_t tn = ulen(text), mark;
  puta(&o, "{\"result\":true,\"data\":{\"match_term\":[");
  for (int i = 0; i < nlibs && (match_pattern & 1); i++) {
    Lib *l = &libs[i];
    if (l->src != src_lang || l->tgt != tgt_lang || !listed(term_libs, i + 1)) continue;
    for (size_t k = 0; k < l->n; k++) {
      if (!contains(text, tn, l->e[k].src, l->e[k].len) || !begin(&o, &mark)) continue;
      puta(&o, "{\"source\":"); puts16(&o, l->e[k].src);
      puta(&o, ",\"target\":"); puts16(&o, l->e[k].tgt); put(&o, '}');
      end(&o, mark);
    }
  }
  puta(&o, "],\"match_sent\":[");
  for (int i = 0; i < nlibs && (match_pattern & 2); i++) {
    Lib *l = &libs[i];
    if (l->src != src_lang || l->tgt != tgt_lang || !listed(corpus_libs, i + 1)) continue;
    for (size_t k = 0; k < l->n; k++) {
      int rate = similarity(text, tn, l->e[k].src, l->e[k].len, match_rate);
      if (rate < 0 || rate < match_rate || !begin(&o, &mark)) continue;
      puta(&o, "{\"source\":"); puts16(&o, l->e[k].src);
      puta(&o, ",\"target\":"); puts16(&o, l->e[k].tgt);
      puta(&o, ",\"match_rate\":"); putn(&o, rate); put(&o, '}');
      end(&o, mark);
    }
  }
  int ok = finish(&o, "]}}");
  pthread_mutex_unlock(&mu);
  return ok;
}

int GetLibList(void *h, const U *customer, int src_lang, int tgt_lang, U *infos) {
  (void)customer; (void)src_lang; (void)tgt_lang; /* all of them: the caller filters */
  if (h != &session || !infos) return 0;
  pthread_mutex_lock(&mu);
  Out o = {infos, 0, OUT_CAP - 16, 0};
  size_t mark;
  puta(&o, "{\"result\":true,\"data\":[");
  for (int i = 0; i < nlibs; i++) {
    if (!begin(&o, &mark)) break;
    puta(&o, "{\"library_local_id\":"); putn(&o, i + 1);
    puta(&o, ",\"library_name\":"); puts16(&o, libs[i].name);
    puta(&o, ",\"type\":"); putn(&o, libs[i].type);
    puta(&o, ",\"source_language_id\":"); putn(&o, libs[i].src);
    puta(&o, ",\"target_language_id\":"); putn(&o, libs[i].tgt); put(&o, '}');
    end(&o, mark);
  }
  int ok = finish(&o, "]}");
  pthread_mutex_unlock(&mu);
  return ok;
}

void Sync(void *h, int lib_id, int lib_type) { (void)h; (void)lib_id; (void)lib_type; }

/* the local memory is always in step: count = total = the library's entries */
int CheckLibStatus(void *h, int lib_id, int lib_type, int *count, int *total_count) {
  (void)lib_type;
  pthread_mutex_lock(&mu);
  Lib *l = find(h, lib_id);
  int n = l ? (int)l->n : 0;
  pthread_mutex_unlock(&mu);
  if (count) *count = n;
  if (total_count) *total_count = n;
  return l != NULL;
}

float CheckLocalLibStatus(void *h, int lib_id, int lib_type, int *count, int *total_count) {
  return CheckLibStatus(h, lib_id, lib_type, count, total_count) ? 1.0f : 0.0f;
}

int IsIndexFinished(void *h, int lib_id) { (void)lib_id; return h == &session; }

int CallSync(void *h) { return h == &session; }
