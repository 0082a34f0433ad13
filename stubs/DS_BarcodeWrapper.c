/* Stand-in for DS_BarcodeWrapper.dll, the barcode driver of the DS3/DS31/DS5/DS7 PDAs, and for its reader.
   Settings live in memory. The reader is the file named by DS_SCAN_INPUT, else standard input: each scan
   reads one line "<symbology number> <text>". There is no window system: a window handle is taken as the
   address of its procedure, called with WM_USER, wParam the symbology and lParam the UTF-16 text. */
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { SUCCESS = 1, ERR = -1, ERR_PARAMETER = -2, ERR_OPENED = -6, ERR_NOTOPENED = -7, ERR_OEMOPENFAIL = -8,
       ERR_NOT_SUPPROT_SYMBOLOGY = -55, SYMBOLOGIES = 83, WM_USER = 0x400, MAX_PATH = 260 };

typedef struct { uint16_t *text; } DS_BARCODE;
typedef struct { int symbology; uint16_t *text; } DS_BARCODE_WITH_TYPE;
typedef struct { int b[4]; } DS3_SCANKEY;
typedef struct { int b[8]; } DS7_SCANKEY;
typedef struct { int v[8]; } DS3_KEY_OPTION;
typedef struct { int v[16]; } DS7_KEY_OPTION;
typedef intptr_t (*WNDPROC)(void *, unsigned, intptr_t, intptr_t);

static int in = -1, timeout = 5000, enable = 1, disabled[SYMBOLOGIES], soundType[2] = { 1, 1 };
static char soundPath[2][MAX_PATH];
static WNDPROC window;
static void (*callback)(DS_BARCODE);
static void (*callbackWithType)(DS_BARCODE_WITH_TYPE);
static DS3_SCANKEY ds3Key;
static DS7_SCANKEY ds7Key;
static DS3_KEY_OPTION ds3Option;
static DS7_KEY_OPTION ds7Option;

#define OPENED if (in < 0) return ERR_NOTOPENED
#define SET(to, from) { OPENED; to = from; return SUCCESS; }
#define RESULT(r) OPENED; if ((unsigned)(r) > 1) return ERR_PARAMETER
#define SYMBOLOGY(s) OPENED; if ((unsigned)(s) >= SYMBOLOGIES) return ERR_NOT_SUPPROT_SYMBOLOGY

static int env(const char *name, int unset) { const char *v = getenv(name); return v ? atoi(v) : unset; }

int DSBarcodeOpen(void)
{
    const char *path = getenv("DS_SCAN_INPUT");
    if (in >= 0) return ERR_OPENED;
    in = path ? open(path, O_RDONLY) : dup(0);
    return in < 0 ? ERR_OEMOPENFAIL : SUCCESS;
}

int DSBarcodeClose(void) { OPENED; close(in); in = -1; return SUCCESS; }
int DSBarcodeSetWindow(WNDPROC w) SET(window, w)
int DSBarcodeSetCallback(void (*c)(DS_BARCODE)) SET(callback, c)
int DSBarcodeSetCallbackWithType(void (*c)(DS_BARCODE_WITH_TYPE)) SET(callbackWithType, c)
int DSBarcodeSetTimeOut(int t) SET(timeout, t)
int DSBarcodeGetTimeOut(int *t) SET(*t, timeout)
int DSBarcodeSetSoundType(int r, int t) { RESULT(r); soundType[r] = t; return SUCCESS; }
int DSBarcodeGetSoundType(int *r, int *t) { RESULT(*r); *t = soundType[*r]; return SUCCESS; }
int DSBarcodeSetSoundPath(int r, const char *p) { RESULT(r); strncpy(soundPath[r], p, MAX_PATH - 1); return SUCCESS; }
int DSBarcodeGetSoundPath(int r, char *p) { RESULT(r); strcpy(p, soundPath[r]); return SUCCESS; }
int DSBarcodeSetDS3ScanKey(DS3_SCANKEY k) SET(ds3Key, k)
int DSBarcodeGetDS3ScanKey(DS3_SCANKEY *k) SET(*k, ds3Key)
int DSBarcodeSetDS7ScanKey(DS7_SCANKEY k) SET(ds7Key, k)
int DSBarcodeGetDS7ScanKey(DS7_SCANKEY *k) SET(*k, ds7Key)
int DSBarcodeSetEnable(int e) SET(enable, e)
int DSBarcodeSetDS3Keyoptions(DS3_KEY_OPTION o) SET(ds3Option, o)
int DSBarcodeGetDS3Keyoptions(DS3_KEY_OPTION *o) SET(*o, ds3Option)
int DSBarcodeSetDS7Keyoptions(DS7_KEY_OPTION o) SET(ds7Option, o)
int DSBarcodeGetDS7Keyoptions(DS7_KEY_OPTION *o) SET(*o, ds7Option)
int DSBarcodeSetSymbologyEnable(int s, int e) { SYMBOLOGY(s); disabled[s] = !e; return SUCCESS; }
int DSBarcodeGetSymbologyEnable(int s, int *e) { SYMBOLOGY(s); *e = !disabled[s]; return SUCCESS; }
int DSBarcodeSetSymbologyAllEnable(void) { OPENED; memset(disabled, 0, sizeof disabled); return SUCCESS; }
int DSBarcodeSetSymbologyAllDisable(void) { OPENED; memset(disabled, 1, sizeof disabled); return SUCCESS; }
int DSBarcodeGetOSVersion(int *v) SET(*v, env("DS_OS_VERSION", 0))
int DSBarcodeGetPDAModel(int *m) SET(*m, env("DS_PDA_MODEL", 0))
int DSBarcodeGetBarcodeModuleType(int *t) SET(*t, env("DS_READER_TYPE", -1))

int DSBarcodeGetSymbologyFromMsgWParam(intptr_t w, int *s)
{
    OPENED;
    *s = (uintptr_t)w < SYMBOLOGIES ? (int)w : -1;
    return *s < 0 ? ERR_PARAMETER : SUCCESS;
}

/* The trigger: waits up to the timeout for one line and delivers its barcode. */
int DSBarcodeScanStart(void)
{
    char line[1024];
    uint16_t text[1024];
    int n = 0, s, i = 0;
    char *p;
    struct pollfd fd = { 0 };
    OPENED;
    if (!enable) return ERR;
    fd.fd = in;
    fd.events = POLLIN;
    if (poll(&fd, 1, timeout) <= 0) return SUCCESS;
    while (n < (int)sizeof line - 1 && read(in, line + n, 1) == 1 && line[n] != '\n') n++;
    line[n] = 0;
    s = (int)strtol(line, &p, 10);
    if (p == line || (unsigned)s >= SYMBOLOGIES || disabled[s]) return SUCCESS;
    for (p += *p == ' '; *p; i++) { /* UTF-8 to UTF-16 */
        unsigned c = (unsigned char)*p++, more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        while (more-- && *p) c = c << 6 | (*p++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; text[i++] = 0xD800 | c >> 10; c = 0xDC00 | (c & 0x3FF); }
        text[i] = c;
    }
    text[i] = 0;
    if (callback) callback((DS_BARCODE){ text });
    if (callbackWithType) callbackWithType((DS_BARCODE_WITH_TYPE){ s, text });
    if (window) window((void *)window, WM_USER, s, (intptr_t)text);
    return SUCCESS;
}

int DSBarcodeScanStop(void) { OPENED; return SUCCESS; }
