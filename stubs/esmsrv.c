/*
 * Stand-in, not the real thing: it replaces COM's class activation (CoCreateInstance, which Mono
 * imports from "ole32.dll" and finds as libole32.so) and the EsmService COM server, which commands
 * embroidery machines. It commands no machine: each connection keeps in memory what a machine
 * would report, and every answer is computed from the calls made. Built by the Makefile beside it.
 */
#include <dirent.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef WCHAR *BSTR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#pragma pack(push, 2)
typedef struct { uint16_t tcpip; uint8_t b1, b2, b3, b4; uint16_t port, baudRate; uint8_t name[32], mac[18]; } TConnInfo;
#pragma pack(pop)

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define CLASS_NOT_REGISTERED ((HRESULT)0x80040154)
#define NO_CONNECTION ((HRESULT)0x80040200)
#define CANNOT_CONNECT ((HRESULT)0x80040202)
#define FILE_NOT_FOUND ((HRESULT)0x80030002)

enum { SEW_NO_PORT, SEW_OFFLINE, SEW_IDLE, SEW_SEW_STARTING, SEW_SEWING, SEW_PAUSED, SEW_COMPLETED, SEW_ERROR };
enum { MAXCONN = 64, MAXSINK = 64 };

static const GUID CLSID_EsmSrvClass = {0xE5BC18E0, 0xD97C, 0x4C9B, {0x92, 0xAB, 0x6E, 0x36, 0x55, 0x80, 0xE0, 0xCD}};
static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IEsmSrv = {0xE759E57D, 0xDE14, 0x4B9F, {0xBD, 0xD2, 0xFD, 0xA0, 0x08, 0x9B, 0xB2, 0x19}};
static const GUID IID_IEsmSrvEvents = {0x1C90BEAE, 0x2BC3, 0x4DA7, {0x88, 0xC3, 0x45, 0x12, 0x7C, 0xAC, 0x07, 0xAA}};
static const GUID IID_ICPContainer = {0xB196B284, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};
static const GUID IID_ICP = {0xB196B286, 0xBAB4, 0x101A, {0xB6, 0x9C, 0x00, 0xAA, 0x00, 0x34, 0x1D, 0x07}};
static const GUID IID_IStream = {0x0000000C, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};

/* Calls slot n of a COM object's vtable as a function of type T. */
#define VCALL(p, n, T) ((T)(*(void ***)(p))[n])
#define IS(iid, g) (memcmp((iid), &(g), sizeof(GUID)) == 0)

static HRESULT notimpl(void) { return E_NOTIMPL; }
static uint32_t com_addref(void *p) { return VCALL(p, 1, uint32_t (*)(void *))(p); }
static uint32_t com_release(void *p) { return VCALL(p, 2, uint32_t (*)(void *))(p); }

/* ---- strings: a BSTR is UTF-16 after a 32-bit byte length, allocated with malloc ---- */

static BSTR bstr_alloc(const WCHAR *w, size_t n)
{
    char *p = malloc(4 + 2 * n + 2);
    uint32_t bytes = (uint32_t)(2 * n);
    memcpy(p, &bytes, 4);
    if (w) memcpy(p + 4, w, 2 * n);
    ((WCHAR *)(p + 4))[n] = 0;
    return (BSTR)(p + 4);
}

static size_t bstr_len(BSTR b) { return b ? *(uint32_t *)((char *)b - 4) / 2 : 0; }
static BSTR bstr_dup(BSTR b) { return bstr_alloc(b, bstr_len(b)); }
static void bstr_free(BSTR b) { if (b) free((char *)b - 4); }

static BSTR bstr_utf8(const char *s)
{
    size_t n = 0, cap = strlen(s) + 1;
    WCHAR *w = malloc(2 * cap);
    const unsigned char *u = (const unsigned char *)s;
    while (*u) {
        uint32_t c = *u++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        for (; more && (*u & 0xC0) == 0x80; more--) c = (c << 6) | (*u++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; w[n++] = (WCHAR)(0xD800 | (c >> 10)); c = 0xDC00 | (c & 0x3FF); }
        w[n++] = (WCHAR)c;
    }
    BSTR b = bstr_alloc(w, n);
    free(w);
    return b;
}

static char *utf8_bstr(BSTR b)
{
    size_t n = bstr_len(b), o = 0;
    char *s = malloc(4 * n + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = b[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (b[++i] - 0xDC00);
        if (c < 0x80) s[o++] = (char)c;
        else if (c < 0x800) { s[o++] = (char)(0xC0 | c >> 6); s[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { s[o++] = (char)(0xE0 | c >> 12); s[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); s[o++] = (char)(0x80 | (c & 0x3F)); }
        else { s[o++] = (char)(0xF0 | c >> 18); s[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); s[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); s[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    s[o] = 0;
    return s;
}

/* ---- IStream over a copy of some bytes: Read works, the rest is E_NOTIMPL ---- */

typedef struct { void **vtbl; uint32_t refs; unsigned char *data; size_t len, pos; } Stream;

static HRESULT stream_qi(Stream *s, const GUID *iid, void **out)
{
    if (!IS(iid, IID_IUnknown) && !IS(iid, IID_IStream)) { *out = NULL; return E_NOINTERFACE; }
    s->refs++;
    *out = s;
    return S_OK;
}

static uint32_t stream_addref(Stream *s) { return ++s->refs; }

static uint32_t stream_release(Stream *s)
{
    uint32_t r = --s->refs;
    if (r == 0) { free(s->data); free(s); }
    return r;
}

static HRESULT stream_read(Stream *s, void *buf, uint32_t cb, uint32_t *read)
{
    size_t n = s->len - s->pos < cb ? s->len - s->pos : cb;
    memcpy(buf, s->data + s->pos, n);
    s->pos += n;
    if (read) *read = (uint32_t)n;
    return S_OK;
}

static void *stream_vtbl[14] = {stream_qi, stream_addref, stream_release, stream_read, notimpl, notimpl,
                                notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl, notimpl};

/* Takes ownership of data. */
static void stream_new(unsigned char *data, size_t len, void **strm, uint32_t *size)
{
    Stream *s = calloc(1, sizeof *s);
    s->vtbl = stream_vtbl;
    s->refs = 1;
    s->data = data;
    s->len = len;
    *strm = s;
    *size = (uint32_t)len;
}

/* ---- the service ---- */

typedef struct {
    int used, devNo, cookie, state, err, nPos, nMax, speed, sending, loaded, ncol;
    BSTR host, name;
    TConnInfo param;
    unsigned char *data;
    size_t len;
    int *map; /* design colour -> needle */
} Conn;

typedef struct {
    void **vtbl, **cpcVtbl, **cpVtbl; /* IEsmSrv, IConnectionPointContainer, IConnectionPoint */
    uint32_t refs;
    Conn conns[MAXCONN];
    int nextCookie, ncolors, nsinks;
    uint32_t nextSinkCookie;
    int *colors;
    char *dir;
    void *sinks[MAXSINK]; /* each sink's IEsmSrvEvents */
    uint32_t sinkCookies[MAXSINK];
} Srv;

#define SRV(p, field) ((Srv *)((char *)(p) - offsetof(Srv, field)))

static HRESULT srv_qi(void *p, const GUID *iid, void **out);
static uint32_t srv_addref(void *p) { return ++SRV(p, vtbl)->refs; }
static uint32_t srv_release(void *p) { return --SRV(p, vtbl)->refs; }
static HRESULT cpc_qi(void *p, const GUID *iid, void **out) { return srv_qi(SRV(p, cpcVtbl), iid, out); }
static uint32_t cpc_addref(void *p) { return ++SRV(p, cpcVtbl)->refs; }
static uint32_t cpc_release(void *p) { return --SRV(p, cpcVtbl)->refs; }
static uint32_t cp_addref(void *p) { return ++SRV(p, cpVtbl)->refs; }
static uint32_t cp_release(void *p) { return --SRV(p, cpVtbl)->refs; }

static HRESULT srv_qi(void *p, const GUID *iid, void **out)
{
    Srv *s = SRV(p, vtbl);
    *out = IS(iid, IID_IUnknown) || IS(iid, IID_IEsmSrv) ? (void *)&s->vtbl
         : IS(iid, IID_ICPContainer) ? (void *)&s->cpcVtbl : NULL;
    if (!*out) return E_NOINTERFACE;
    s->refs++;
    return S_OK;
}

static HRESULT cp_qi(void *p, const GUID *iid, void **out)
{
    if (!IS(iid, IID_IUnknown) && !IS(iid, IID_ICP)) { *out = NULL; return E_NOINTERFACE; }
    cp_addref(p);
    *out = p;
    return S_OK;
}

static HRESULT cpc_find(void *p, const GUID *iid, void **cp)
{
    Srv *s = SRV(p, cpcVtbl);
    if (!IS(iid, IID_IEsmSrvEvents)) { *cp = NULL; return NO_CONNECTION; }
    *cp = &s->cpVtbl;
    s->refs++;
    return S_OK;
}

static HRESULT cp_advise(void *p, void *unk, uint32_t *cookie)
{
    Srv *s = SRV(p, cpVtbl);
    void *ev;
    if (s->nsinks == MAXSINK) return E_OUTOFMEMORY;
    if (VCALL(unk, 0, HRESULT (*)(void *, const GUID *, void **))(unk, &IID_IEsmSrvEvents, &ev) < 0) return CANNOT_CONNECT;
    s->sinks[s->nsinks] = ev;
    *cookie = s->sinkCookies[s->nsinks++] = ++s->nextSinkCookie;
    return S_OK;
}

static HRESULT cp_unadvise(void *p, uint32_t cookie)
{
    Srv *s = SRV(p, cpVtbl);
    for (int i = 0; i < s->nsinks; i++) {
        if (s->sinkCookies[i] != cookie) continue;
        void *ev = s->sinks[i];
        s->nsinks--;
        memmove(s->sinks + i, s->sinks + i + 1, (s->nsinks - i) * sizeof *s->sinks);
        memmove(s->sinkCookies + i, s->sinkCookies + i + 1, (s->nsinks - i) * sizeof *s->sinkCookies);
        com_release(ev);
        return S_OK;
    }
    return NO_CONNECTION;
}

static void *cpc_vtbl[5] = {cpc_qi, cpc_addref, cpc_release, notimpl, cpc_find};
static void *cp_vtbl[8] = {cp_qi, cp_addref, cp_release, notimpl, notimpl, cp_advise, cp_unadvise, notimpl};

/* Runs the statement after it once for each sink advised now, with *e the sink; a handler that
 * adds or removes sinks doesn't change who gets this event. */
static int snapshot(Srv *s, void **v)
{
    for (int i = 0; i < s->nsinks; i++) com_addref(v[i] = s->sinks[i]);
    return s->nsinks;
}
#define EACH_SINK(s, e) for (void *v_[MAXSINK], **e = v_, **end_ = v_ + snapshot(s, v_); e < end_; com_release(*e++))
#define FIRE(s, slot, T, ...) EACH_SINK(s, e_) VCALL(*e_, slot, HRESULT (*) T)(*e_, __VA_ARGS__)

static void status_change(Srv *s, Conn *c, int state)
{
    c->state = state;
    FIRE(s, 7, (void *, int, uint8_t), c->cookie, (uint8_t)state);
}

static Conn *find(Srv *s, int cookie)
{
    for (int i = 0; i < MAXCONN; i++)
        if (s->conns[i].used && s->conns[i].cookie == cookie) return &s->conns[i];
    return NULL;
}

#define CONN(c, cookie) Conn *c = find(s, cookie); if (!c) return E_INVALIDARG

static void forget(Conn *c)
{
    bstr_free(c->host);
    bstr_free(c->name);
    free(c->data);
    free(c->map);
    memset(c, 0, sizeof *c);
}

/* A relative name is taken in the folder that SetDirectory gave. */
static char *path_of(Srv *s, BSTR name)
{
    char *n = utf8_bstr(name);
    if (!s->dir || n[0] == '/') return n;
    char *p = malloc(strlen(s->dir) + strlen(n) + 2);
    sprintf(p, "%s/%s", s->dir, n);
    free(n);
    return p;
}

static int read_file(Srv *s, BSTR name, unsigned char **data, size_t *len)
{
    char *path = path_of(s, name);
    FILE *f = fopen(path, "rb");
    struct stat st;
    free(path);
    if (!f || fstat(fileno(f), &st) != 0 || !S_ISREG(st.st_mode)) { if (f) fclose(f); return -1; }
    *data = malloc(st.st_size + 1);
    *len = fread(*data, 1, st.st_size, f);
    fclose(f);
    return 0;
}

static int needle(Conn *c) { return c->ncol > 0 ? c->map[0] : 0; }

/* Takes ownership of name and data; design colour i goes to needle i. */
static void set_design(Srv *s, Conn *c, BSTR name, unsigned char *data, size_t len)
{
    bstr_free(c->name);
    free(c->data);
    free(c->map);
    c->name = name;
    c->data = data;
    c->len = len;
    c->nMax = (int)len;
    c->nPos = 0;
    c->loaded = 1;
    c->ncol = s->ncolors;
    c->map = malloc((c->ncol + 1) * sizeof *c->map);
    for (int i = 0; i < c->ncol; i++) c->map[i] = i;
}

static void send_design(Srv *s, Conn *c)
{
    c->sending = 1;
    FIRE(s, 14, (void *, int), c->cookie);
    EACH_SINK(s, e) {
        int total = 0;
        VCALL(*e, 11, HRESULT (*)(void *, int, BSTR, int, int *))(*e, c->cookie, c->name, (int)c->len, &total);
        if (total > 0) c->nMax = total;
    }
    for (int r = 0; r <= 100; r += 25) FIRE(s, 8, (void *, int, int), c->cookie, r);
    c->sending = 0;
    FIRE(s, 9, (void *, int, int), c->cookie, 0);
    status_change(s, c, SEW_SEW_STARTING);
}

static HRESULT GetMachineState(void *p, int cookie, BSTR *addr, uint8_t *state, int *nErr)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    if (c->param.tcpip) {
        char a[32];
        sprintf(a, "%u.%u.%u.%u:%u", c->param.b1, c->param.b2, c->param.b3, c->param.b4, c->param.port);
        *addr = bstr_utf8(a);
    } else *addr = bstr_dup(c->host);
    *state = (uint8_t)c->state;
    *nErr = c->err;
    return S_OK;
}

static HRESULT GetImage(void *p, BSTR file, void **strm, uint32_t *size)
{
    unsigned char *data;
    size_t len;
    if (read_file(SRV(p, vtbl), file, &data, &len)) return FILE_NOT_FOUND;
    stream_new(data, len, strm, size);
    return S_OK;
}

static int by_name(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

static HRESULT GetImageFile(void *p, int index, BSTR *name)
{
    Srv *s = SRV(p, vtbl);
    const char *dir = s->dir ? s->dir : ".";
    char **names = NULL;
    int n = 0;
    struct dirent *de;
    struct stat st;
    if (index < 0) return E_INVALIDARG;
    DIR *d = opendir(dir);
    if (!d) return FILE_NOT_FOUND;
    while ((de = readdir(d))) {
        char *path = malloc(strlen(dir) + strlen(de->d_name) + 2);
        sprintf(path, "%s/%s", dir, de->d_name);
        if (stat(path, &st) == 0 && S_ISREG(st.st_mode)) {
            names = realloc(names, (n + 1) * sizeof *names);
            names[n++] = strdup(de->d_name);
        }
        free(path);
    }
    closedir(d);
    qsort(names, n, sizeof *names, by_name);
    *name = bstr_utf8(index < n ? names[index] : "");
    for (int i = 0; i < n; i++) free(names[i]);
    free(names);
    return S_OK;
}

static HRESULT GetTraceImage(void *p, int cookie, uint8_t bSewing, uint8_t bSmall, void **strm, uint32_t *size)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    size_t n = bSewing && (size_t)c->nPos < c->len ? (size_t)c->nPos : c->len, k = 0;
    unsigned char *data = malloc(n + 1);
    for (size_t i = 0; i < n; i += bSmall ? 2 : 1) data[k++] = c->data[i];
    stream_new(data, k, strm, size);
    return S_OK;
}

static HRESULT SetDirectory(void *p, BSTR dir)
{
    Srv *s = SRV(p, vtbl);
    free(s->dir);
    s->dir = utf8_bstr(dir);
    return S_OK;
}

static HRESULT DisconnectAll(void *p)
{
    Srv *s = SRV(p, vtbl);
    for (int i = 0; i < MAXCONN; i++) {
        if (!s->conns[i].used) continue;
        status_change(s, &s->conns[i], SEW_OFFLINE);
        forget(&s->conns[i]);
    }
    return S_OK;
}

static HRESULT LoadSysColors(void *p)
{
    Srv *s = SRV(p, vtbl);
    char *path = malloc((s->dir ? strlen(s->dir) : 1) + 12), line[256], *end;
    sprintf(path, "%s/colors.txt", s->dir ? s->dir : ".");
    FILE *f = fopen(path, "r");
    free(path);
    s->ncolors = 0;
    while (f && fgets(line, sizeof line, f)) {
        long v = strtol(line, &end, 16);
        if (end == line) continue;
        s->colors = realloc(s->colors, (s->ncolors + 1) * sizeof *s->colors);
        s->colors[s->ncolors++] = (int)v;
    }
    if (f) fclose(f);
    return S_OK;
}

static HRESULT Connect(void *p, int devNo, BSTR host, TConnInfo param, int *cookie)
{
    Srv *s = SRV(p, vtbl);
    Conn *c = NULL;
    for (int i = 0; i < MAXCONN && !c; i++)
        if (s->conns[i].used && s->conns[i].devNo == devNo) c = &s->conns[i];
    for (int i = 0; i < MAXCONN && !c; i++)
        if (!s->conns[i].used) c = &s->conns[i];
    if (!c) return E_OUTOFMEMORY;
    forget(c);
    c->used = 1;
    c->devNo = devNo;
    c->cookie = *cookie = ++s->nextCookie;
    c->host = bstr_dup(host);
    c->param = param;
    status_change(s, c, SEW_IDLE);
    return S_OK;
}

static HRESULT GetState(void *p, int cookie, int *state)
{
    Conn *c = find(SRV(p, vtbl), cookie);
    *state = c ? c->state : SEW_NO_PORT;
    return S_OK;
}

static HRESULT IsSending(void *p, int cookie, int *sending)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    *sending = c->sending;
    return S_OK;
}

static HRESULT SendStart(void *p, int cookie)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    if (c->loaded) send_design(s, c);
    else { c->err = 1; status_change(s, c, SEW_ERROR); }
    return S_OK;
}

static HRESULT Disconnect(void *p, int cookie)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    status_change(s, c, SEW_OFFLINE);
    forget(c);
    return S_OK;
}

static HRESULT GetCookie(void *p, int devNo, int *cookie)
{
    Srv *s = SRV(p, vtbl);
    *cookie = 0;
    for (int i = 0; i < MAXCONN; i++)
        if (s->conns[i].used && s->conns[i].devNo == devNo) *cookie = s->conns[i].cookie;
    return S_OK;
}

static HRESULT GetProgress(void *p, int cookie, uint8_t *state, int *nPos, int *nMax, int *nError, uint16_t *nRot,
                           uint8_t *nNeedleNo, int *nRemain)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    *state = (uint8_t)c->state;
    *nPos = c->nPos;
    *nMax = c->nMax;
    *nError = c->err;
    *nRot = (uint16_t)c->speed;
    *nNeedleNo = (uint8_t)needle(c);
    *nRemain = c->nMax - c->nPos;
    return S_OK;
}

static HRESULT get_StitchColor(void *p, int cookie, int index, int *color)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    if (index < 0 || index >= c->ncol || c->map[index] >= s->ncolors) return E_INVALIDARG;
    *color = s->colors[c->map[index]];
    return S_OK;
}

static HRESULT LoadStitch(void *p, int cookie, BSTR name)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    unsigned char *data;
    size_t len;
    if (read_file(s, name, &data, &len)) return FILE_NOT_FOUND;
    set_design(s, c, bstr_dup(name), data, len);
    return S_OK;
}

static HRESULT get_MachineColorCount(void *p, int cookie, int *count)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    *count = s->ncolors;
    return S_OK;
}

static HRESULT get_MachineColor(void *p, int cookie, int index, int *color)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    if (index < 0 || index >= s->ncolors) return E_INVALIDARG;
    *color = s->colors[index];
    return S_OK;
}

static HRESULT ChangeColor(void *p, int cookie, int fromIndex, int toIndex)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    if (fromIndex < 0 || fromIndex >= c->ncol || toIndex < 0 || toIndex >= s->ncolors) return E_INVALIDARG;
    c->map[fromIndex] = toIndex;
    return S_OK;
}

static HRESULT SendStartStream(void *p, int cookie, void *unk)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    void *strm;
    unsigned char *data = NULL;
    size_t len = 0;
    uint32_t got;
    if (!unk || VCALL(unk, 0, HRESULT (*)(void *, const GUID *, void **))(unk, &IID_IStream, &strm) < 0) return E_NOINTERFACE;
    do {
        data = realloc(data, len + 4096);
        got = 0;
        if (VCALL(strm, 3, HRESULT (*)(void *, void *, uint32_t, uint32_t *))(strm, data + len, 4096, &got) < 0) got = 0;
        len += got;
    } while (got > 0);
    com_release(strm);
    set_design(s, c, bstr_alloc(NULL, 0), data, len);
    send_design(s, c);
    return S_OK;
}

static HRESULT get_ErrMessage(void *p, int code, BSTR *msg)
{
    char m[32];
    if (code == 0) strcpy(m, "no error");
    else if (code == 1) strcpy(m, "no design loaded");
    else sprintf(m, "error %d", code);
    *msg = bstr_utf8(m);
    return S_OK;
}

static HRESULT SyncChangeSpeed(void *p, int nSpeed)
{
    Srv *s = SRV(p, vtbl);
    for (int i = 0; i < MAXCONN; i++) {
        if (!s->conns[i].used) continue;
        s->conns[i].speed = nSpeed;
        FIRE(s, 13, (void *, int, int, int), 1, s->conns[i].cookie, 1);
    }
    return S_OK;
}

static HRESULT OnTimer(void *p, int cookie, int nTimerTick, uint8_t *curStatus, uint32_t *curStitchNum, int *nErrorCode)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    if (c->state == SEW_SEW_STARTING || c->state == SEW_SEWING) {
        c->nPos = c->nPos + nTimerTick < c->nMax ? c->nPos + nTimerTick : c->nMax;
        c->state = SEW_SEWING;
        FIRE(s, 10, (void *, int, uint8_t, int, int, int, uint16_t, uint8_t), c->cookie, (uint8_t)c->state, c->nPos,
             c->nMax, c->err, (uint16_t)c->speed, (uint8_t)needle(c));
        if (c->nPos >= c->nMax) {
            c->state = SEW_COMPLETED;
            FIRE(s, 12, (void *, int, int, int), c->cookie, 1, needle(c));
            status_change(s, c, SEW_COMPLETED);
        }
    }
    *curStatus = (uint8_t)c->state;
    *curStitchNum = (uint32_t)c->nPos;
    *nErrorCode = c->err;
    return S_OK;
}

static HRESULT ClearError(void *p, int cookie)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    c->err = 0;
    if (c->state == SEW_ERROR) status_change(s, c, SEW_IDLE);
    return S_OK;
}

static HRESULT get_SewingFilename(void *p, int cookie, BSTR *name)
{
    Srv *s = SRV(p, vtbl);
    CONN(c, cookie);
    *name = bstr_dup(c->name);
    return S_OK;
}

/* IUnknown, IDispatch (never called), then IEsmSrv in the order of its C# declaration. */
static void *srv_vtbl[33] = {
    srv_qi, srv_addref, srv_release, notimpl, notimpl, notimpl, notimpl,
    GetMachineState, GetImage, GetImageFile, GetTraceImage, SetDirectory, DisconnectAll /* Exit */,
    LoadSysColors, Connect, GetState, IsSending, SendStart, Disconnect, GetCookie, GetProgress,
    get_StitchColor, LoadStitch, get_MachineColorCount, get_MachineColor, ChangeColor, SendStartStream,
    get_ErrMessage, DisconnectAll, SyncChangeSpeed, OnTimer, ClearError, get_SewingFilename};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t ctx, const GUID *iid, void **out)
{
    *out = NULL;
    if (!IS(clsid, CLSID_EsmSrvClass)) return CLASS_NOT_REGISTERED;
    Srv *s = calloc(1, sizeof *s);
    s->vtbl = srv_vtbl;
    s->cpcVtbl = cpc_vtbl;
    s->cpVtbl = cp_vtbl;
    HRESULT hr = srv_qi(&s->vtbl, iid, out);
    if (hr < 0) free(s);
    return hr;
}
