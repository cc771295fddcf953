/*
 * A stand-in for winmm.dll and the device, for tests on Linux.
 *
 * Mono resolves [DllImport("winmm.dll")] to this libwinmm.so. It exports the midiIn and midiOut
 * functions the program imports (src/CyvaVik/MIDIOut, MIDIIn), with the structure layouts as C#
 * marshals them (MIDIHDR packed, handles int32), one output and one input port whose names a test
 * sets, and behind them a plain device: it keeps a parameter table, answers the identity and
 * edit-buffer dump requests, applies parameter changes and edit buffers, handles factory reset
 * and sends level-meter dumps while its input is started.
 * Everything the device says, and every MOM_DONE, goes out from one thread of its own, as the
 * real API does; the thread runs while a port is open. One mutex and one condition variable guard
 * all state.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <time.h>

#define NOERROR 0
#define BADDEVICEID 2
#define INVALHANDLE 5
#define NOMEM 7
#define INVALFLAG 10
#define INVALPARAM 11
#define STILLPLAYING 65 /* MIDIERR_STILLPLAYING */
#define UNPREPARED 64   /* MIDIERR_UNPREPARED */

#define MHDR_DONE 1
#define MHDR_PREPARED 2
#define MHDR_INQUEUE 4
#define MIM_LONGDATA 0x3C4
#define MOM_DONE 0x3C9
#define CALLBACK_TYPEMASK 0x70000u
#define CALLBACK_FUNCTION 0x30000u

#pragma pack(push, 1)
typedef struct {
    char *lpData;
    int32_t dwBufferLength, dwBytesRecorded;
    uintptr_t dwUser;
    int32_t dwFlags;
    void *lpNext;
    uintptr_t reserved;
    int32_t dwOffset;
    uintptr_t dwReserved[8];
} MIDIHDR;
#pragma pack(pop)

typedef struct {
    uint16_t wMid, wPid;
    uint32_t vDriverVersion;
    char szPname[32];
    uint16_t wTechnology, wVoices, wNotes, wChannelMask;
    uint32_t dwSupport;
} MIDIOUTCAPSA;

typedef struct {
    uint16_t wMid, wPid;
    uint32_t vDriverVersion;
    char szPname[32];
    uint32_t dwSupport;
} MIDIINCAPSA;

typedef void (*midi_proc)(int32_t h, uint32_t msg, uintptr_t inst, uintptr_t p1, uintptr_t p2);

#define QMAX 256
typedef struct {
    int32_t handle;     /* 0 when closed */
    midi_proc cb;
    uintptr_t inst;
    MIDIHDR *q[QMAX];   /* buffers queued by the program, in order */
    int n;
    int flush;          /* out: reset drops the queue; in: count of buffers to give back empty */
} port_t;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static pthread_t worker;
static int running;                      /* the worker runs while a port is open */
static int busy;                         /* the worker is inside a callback */
static int32_t next_handle = 1;
static char out_name[32], in_name[32];
static port_t out, in;
static int started;
static struct timespec start_time, next_meter;

/* The device */
static int16_t table[128][128][128];     /* section, channel, parameter: value, -1 = never set */
static int counts[128];                  /* messages received, by function code; 0x01 = identity requests */
static uint8_t rx[1 << 16];              /* the message being received */
static size_t rx_len;
static uint8_t tx[1 << 18];              /* what the device has yet to send */
static size_t tx_off, tx_len;
static unsigned meter_tick;

static const struct { uint8_t sec_lo, sec_hi, channels, param; uint16_t value; } defaults[] = {
    {0x10, 0x10, 8, 0x00, 0},  {0x10, 0x10, 8, 0x03, 0},  {0x10, 0x10, 2, 0x05, 0},    /* gain, lo-cut, phantom */
    {0x10, 0x10, 2, 0x07, 0},  {0x10, 0x10, 1, 0x02, 1},  {0x10, 0x10, 18, 0x04, 0},   /* Hi-Z, gain margin, phase */
    {0x20, 0x29, 18, 0x00, 0}, {0x20, 0x29, 18, 0x01, 0}, {0x20, 0x29, 18, 0x04, 50},  /* input mute, solo, pan */
    {0x20, 0x29, 18, 0x05, 0}, {0x20, 0x20, 18, 0x02, 8256},                           /* level, effect send */
    {0x30, 0x39, 20, 0x00, 0}, {0x30, 0x39, 20, 0x01, 0}, {0x30, 0x39, 20, 0x04, 50},  /* playback */
    {0x30, 0x39, 20, 0x05, 0}, {0x30, 0x30, 20, 0x02, 8256}, {0x30, 0x39, 20, 0x07, 0},
    {0x40, 0x40, 10, 0x00, 0}, {0x40, 0x40, 10, 0x04, 8256}, {0x40, 0x40, 10, 0x07, 8256}, /* master */
    {0x40, 0x40, 1, 0x01, 0},  {0x50, 0x50, 1, 0x00, 0},  {0x50, 0x50, 1, 0x01, 0},    /* loopback, effect */
    {0x61, 0x61, 1, 0x0C, 0},  {0x61, 0x61, 1, 0x12, 0},                               /* clock, phones 2 */
};

static int self_is_worker(void) { return pthread_equal(pthread_self(), worker); }

static void send_bytes(const uint8_t *p, size_t n)
{
    if (!in.handle || tx_len + n > sizeof tx)
        return; /* nobody listens */
    if (tx_off) {
        memmove(tx, tx + tx_off, tx_len - tx_off);
        tx_len -= tx_off;
        tx_off = 0;
    }
    memcpy(tx + tx_len, p, n);
    tx_len += n;
}

static void send_dump(void)
{
    static uint8_t m[7 + 5 * 16383 + 1] = {0xF0, 0x52, 0x00, 0x6C, 0x28};
    size_t len = 7, n = 0;
    for (int s = 0; s < 128; s++)
        for (int c = 0; c < 128; c++)
            for (int p = 0; p < 128 && n < 16383; p++)
                if (table[s][c][p] >= 0) {
                    uint8_t u[5] = {s, c, p, (table[s][c][p] >> 7) & 0x7F, table[s][c][p] & 0x7F};
                    memcpy(m + len, u, 5);
                    len += 5;
                    n++;
                }
    m[5] = (n >> 7) & 0x7F;
    m[6] = n & 0x7F;
    m[len++] = 0xF7;
    send_bytes(m, len);
}

static void set_param(const uint8_t *u)
{
    if (u[0] == 0x61 && u[2] == 0x00) { /* factory reset */
        memset(table, 0xFF, sizeof table);
        for (size_t i = 0; i < sizeof defaults / sizeof defaults[0]; i++)
            for (int s = defaults[i].sec_lo; s <= defaults[i].sec_hi; s++)
                for (int c = 0; c < defaults[i].channels; c++)
                    table[s][c][defaults[i].param] = defaults[i].value;
        send_dump();
        return;
    }
    table[u[0] & 0x7F][u[1] & 0x7F][u[2] & 0x7F] = ((u[3] & 0x7F) << 7) | (u[4] & 0x7F);
}

/* One whole SysEx message from the program, F0 to F7. */
static void device_receive(const uint8_t *m, size_t n)
{
    static const uint8_t id_reply[] = {0xF0, 0x7E, 0x00, 0x06, 0x02, 0x52, 0x6C, 0, 0, 0, '1', '.', '0', '0', 0xF7};
    if (n == 6 && m[1] == 0x7E && m[3] == 0x06 && m[4] == 0x01) {
        counts[0x01]++;
        send_bytes(id_reply, sizeof id_reply);
        return;
    }
    if (n < 6 || m[1] != 0x52 || m[2] != 0x00 || m[3] != 0x6C)
        return;
    counts[m[4] & 0x7F]++;
    if (m[4] == 0x31 && n >= 11) {
        set_param(m + 5);
    } else if (m[4] == 0x28 && n >= 8) {
        size_t units = (m[5] << 7) | m[6];
        for (size_t i = 0; i < units && 7 + 5 * i + 5 < n; i++)
            set_param(m + 7 + 5 * i);
    } else if (m[4] == 0x29) {
        send_dump();
    }
}

static void device_parse(const uint8_t *p, size_t n)
{
    for (size_t i = 0; i < n; i++) {
        if (p[i] == 0xF0)
            rx_len = 0;
        else if (rx_len == 0)
            continue; /* outside a message */
        if (rx_len < sizeof rx)
            rx[rx_len++] = p[i];
        if (p[i] == 0xF7) {
            device_receive(rx, rx_len);
            rx_len = 0;
        }
    }
}

static int before(const struct timespec *a, const struct timespec *b)
{
    return a->tv_sec < b->tv_sec || (a->tv_sec == b->tv_sec && a->tv_nsec < b->tv_nsec);
}

static void add_ms(struct timespec *t, long ms)
{
    t->tv_nsec += ms * 1000000L;
    t->tv_sec += t->tv_nsec / 1000000000L;
    t->tv_nsec %= 1000000000L;
}

/* Calls a callback without the lock; close and reset wait while busy. */
static void call(midi_proc cb, int32_t h, uint32_t msg, uintptr_t inst, MIDIHDR *hdr, uintptr_t p2)
{
    busy = 1;
    pthread_mutex_unlock(&mu);
    cb(h, msg, inst, (uintptr_t)hdr, p2);
    pthread_mutex_lock(&mu);
    busy = 0;
    pthread_cond_broadcast(&cv);
}

static MIDIHDR *pop(port_t *p)
{
    MIDIHDR *h = p->q[0];
    memmove(p->q, p->q + 1, --p->n * sizeof p->q[0]);
    h->dwFlags = (h->dwFlags & ~MHDR_INQUEUE) | MHDR_DONE;
    return h;
}

static void *run(void *arg)
{
    (void)arg;
    pthread_mutex_lock(&mu);
    while (out.handle || in.handle) {
        struct timespec now;
        clock_gettime(CLOCK_MONOTONIC, &now);
        if (out.n) { /* the device takes an output buffer */
            MIDIHDR *h = pop(&out);
            if (!out.flush)
                device_parse((const uint8_t *)h->lpData, h->dwBufferLength);
            if (!out.n)
                out.flush = 0;
            if (out.cb)
                call(out.cb, out.handle, MOM_DONE, out.inst, h, 0);
            continue;
        }
        if (in.flush) { /* midiInReset gives the queued buffers back empty */
            MIDIHDR *h = pop(&in);
            in.flush--;
            h->dwBytesRecorded = 0;
            if (in.cb)
                call(in.cb, in.handle, MIM_LONGDATA, in.inst, h, 0);
            continue;
        }
        if (started && in.n && tx_off == tx_len && !before(&now, &next_meter)) {
            /* 46 meters, then an L/R pair for each of the 10 output buses */
            uint8_t m[6 + 2 * 66] = {0xF0, 0x52, 0x00, 0x6C, 0x2A};
            for (int i = 0; i < 66; i++) {
                unsigned v = (meter_tick * 97 + i * 331) & 0x3FFF;
                m[5 + 2 * i] = v >> 7;
                m[6 + 2 * i] = v & 0x7F;
            }
            m[sizeof m - 1] = 0xF7;
            meter_tick++;
            send_bytes(m, sizeof m);
        }
        if (started && !before(&now, &next_meter)) {
            next_meter = now;
            add_ms(&next_meter, 100);
        }
        if (started && in.n && tx_off < tx_len) { /* fill the next input buffer, up to the end of a message */
            MIDIHDR *h = in.q[0];
            int32_t k = 0;
            while (k < h->dwBufferLength && tx_off < tx_len) {
                uint8_t b = tx[tx_off++];
                h->lpData[k++] = (char)b;
                if (b == 0xF7)
                    break;
            }
            pop(&in);
            h->dwBytesRecorded = k;
            long ms = (now.tv_sec - start_time.tv_sec) * 1000L + (now.tv_nsec - start_time.tv_nsec) / 1000000L;
            if (in.cb)
                call(in.cb, in.handle, MIM_LONGDATA, in.inst, h, (uintptr_t)ms);
            continue;
        }
        if (started)
            pthread_cond_timedwait(&cv, &mu, &next_meter);
        else
            pthread_cond_wait(&cv, &mu);
    }
    running = 0; /* ends once both ports are closed, so no thread is left behind */
    pthread_mutex_unlock(&mu);
    return NULL;
}

static void init(void)
{
    pthread_condattr_t a;
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_MONOTONIC);
    pthread_cond_init(&cv, &a);
    memset(table, 0xFF, sizeof table);
}

/* Waits (unless called from a callback) until the worker is out of every callback and cond is false. */
#define WAIT_WHILE(cond) while ((busy || (cond)) && !self_is_worker()) pthread_cond_wait(&cv, &mu)

/* ---- winmm ---- */

uint32_t midiOutGetNumDevs(void) { return 1; }
uint32_t midiInGetNumDevs(void) { return 1; }

uint32_t midiOutGetDevCapsA(uintptr_t id, MIDIOUTCAPSA *caps, uint32_t cb)
{
    MIDIOUTCAPSA c = {0xFFFF, 0xFFFF, 0x0100, "", 1 /* MOD_MIDIPORT */, 0, 0, 0xFFFF, 0};
    if (id != 0)
        return BADDEVICEID;
    if (!caps)
        return INVALPARAM;
    pthread_mutex_lock(&mu);
    memcpy(c.szPname, out_name, sizeof c.szPname);
    pthread_mutex_unlock(&mu);
    memcpy(caps, &c, cb < sizeof c ? cb : sizeof c);
    return NOERROR;
}

uint32_t midiInGetDevCapsA(uintptr_t id, MIDIINCAPSA *caps, uint32_t cb)
{
    MIDIINCAPSA c = {0xFFFF, 0xFFFF, 0x0100, "", 0};
    if (id != 0)
        return BADDEVICEID;
    if (!caps)
        return INVALPARAM;
    pthread_mutex_lock(&mu);
    memcpy(c.szPname, in_name, sizeof c.szPname);
    pthread_mutex_unlock(&mu);
    memcpy(caps, &c, cb < sizeof c ? cb : sizeof c);
    return NOERROR;
}

static uint32_t port_open(port_t *p, int32_t *ph, uint32_t id, uintptr_t cb, uintptr_t inst, uint32_t flags)
{
    uint32_t r = NOERROR;
    if (!ph)
        return INVALPARAM;
    if (id != 0)
        return BADDEVICEID;
    if ((flags & CALLBACK_TYPEMASK) != CALLBACK_FUNCTION && (flags & CALLBACK_TYPEMASK) != 0)
        return INVALFLAG;
    pthread_once(&once, init);
    pthread_mutex_lock(&mu);
    if (p->handle) {
        r = 4; /* MMSYSERR_ALLOCATED */
    } else {
        memset(p, 0, sizeof *p);
        p->handle = *ph = next_handle++;
        p->cb = (flags & CALLBACK_TYPEMASK) ? (midi_proc)cb : NULL;
        p->inst = inst;
        if (!running && pthread_create(&worker, NULL, run, NULL) == 0) {
            pthread_detach(worker);
            running = 1;
        }
    }
    pthread_mutex_unlock(&mu);
    return r;
}

static uint32_t port_close(port_t *p, int32_t h)
{
    uint32_t r = NOERROR;
    pthread_mutex_lock(&mu);
    if (!h || h != p->handle) {
        r = INVALHANDLE;
    } else if (p->n) {
        r = STILLPLAYING;
    } else {
        WAIT_WHILE(0);
        p->handle = 0;
        p->cb = NULL;
        pthread_cond_broadcast(&cv);
        if (p == &in) {
            started = 0;
            tx_off = tx_len = 0;
        }
    }
    pthread_mutex_unlock(&mu);
    return r;
}

static uint32_t header(port_t *p, int32_t h, MIDIHDR *m, uint32_t cb, int op)
{
    uint32_t r = NOERROR;
    pthread_mutex_lock(&mu);
    if (!h || h != p->handle)
        r = INVALHANDLE;
    else if (!m || cb < sizeof(MIDIHDR) || (op != 1 && (!m->lpData || m->dwBufferLength < 0)))
        r = INVALPARAM;
    else if (op == 0) /* prepare */
        m->dwFlags |= MHDR_PREPARED;
    else if (m->dwFlags & MHDR_INQUEUE)
        r = STILLPLAYING;
    else if (op == 1) /* unprepare */
        m->dwFlags &= ~MHDR_PREPARED;
    else if (!(m->dwFlags & MHDR_PREPARED))
        r = UNPREPARED;
    else if (p->n == QMAX)
        r = NOMEM;
    else { /* queue: midiOutLongMsg, midiInAddBuffer */
        m->dwFlags = (m->dwFlags | MHDR_INQUEUE) & ~MHDR_DONE;
        m->dwBytesRecorded = 0;
        p->q[p->n++] = m;
        pthread_cond_broadcast(&cv);
    }
    pthread_mutex_unlock(&mu);
    return r;
}

uint32_t midiOutOpen(int32_t *ph, uint32_t id, uintptr_t cb, uintptr_t inst, uint32_t flags) { return port_open(&out, ph, id, cb, inst, flags); }
uint32_t midiOutClose(int32_t h) { return port_close(&out, h); }
uint32_t midiOutPrepareHeader(int32_t h, MIDIHDR *m, uint32_t cb) { return header(&out, h, m, cb, 0); }
uint32_t midiOutUnprepareHeader(int32_t h, MIDIHDR *m, uint32_t cb) { return header(&out, h, m, cb, 1); }
uint32_t midiOutLongMsg(int32_t h, MIDIHDR *m, uint32_t cb) { return header(&out, h, m, cb, 2); }

uint32_t midiOutReset(int32_t h)
{
    pthread_mutex_lock(&mu);
    if (!h || h != out.handle) {
        pthread_mutex_unlock(&mu);
        return INVALHANDLE;
    }
    out.flush = out.n > 0; /* pending buffers come back done, unsent */
    pthread_cond_broadcast(&cv);
    WAIT_WHILE(out.n);
    pthread_mutex_unlock(&mu);
    return NOERROR;
}

uint32_t midiInOpen(int32_t *ph, uint32_t id, uintptr_t cb, uintptr_t inst, uint32_t flags) { return port_open(&in, ph, id, cb, inst, flags); }
uint32_t midiInClose(int32_t h) { return port_close(&in, h); }
uint32_t midiInPrepareHeader(int32_t h, MIDIHDR *m, uint32_t cb) { return header(&in, h, m, cb, 0); }
uint32_t midiInUnprepareHeader(int32_t h, MIDIHDR *m, uint32_t cb) { return header(&in, h, m, cb, 1); }
uint32_t midiInAddBuffer(int32_t h, MIDIHDR *m, uint32_t cb) { return header(&in, h, m, cb, 2); }

static uint32_t in_state(int32_t h, int op)
{
    pthread_mutex_lock(&mu);
    if (!h || h != in.handle) {
        pthread_mutex_unlock(&mu);
        return INVALHANDLE;
    }
    if (op == 0 && !started) { /* start */
        clock_gettime(CLOCK_MONOTONIC, &start_time);
        next_meter = start_time;
        add_ms(&next_meter, 100);
    }
    started = op == 0;
    if (op == 2) { /* reset: stop, drop what the device had not yet sent, give every queued buffer back */
        tx_off = tx_len = 0;
        in.flush = in.n;
    }
    pthread_cond_broadcast(&cv);
    WAIT_WHILE(in.flush);
    pthread_mutex_unlock(&mu);
    return NOERROR;
}

uint32_t midiInStart(int32_t h) { return in_state(h, 0); }
uint32_t midiInStop(int32_t h) { return in_state(h, 1); }
uint32_t midiInReset(int32_t h) { return in_state(h, 2); }

/* ---- for tests only ---- */

void standin_set_port_names(const char *out_port, const char *in_port)
{
    pthread_mutex_lock(&mu);
    strncpy(out_name, out_port ? out_port : "", sizeof out_name - 1);
    strncpy(in_name, in_port ? in_port : "", sizeof in_name - 1);
    pthread_mutex_unlock(&mu);
}

int standin_get_param(int section, int channel, int param)
{
    int v;
    if (section < 0 || section > 127 || channel < 0 || channel > 127 || param < 0 || param > 127)
        return -1;
    pthread_once(&once, init);
    pthread_mutex_lock(&mu);
    v = table[section][channel][param];
    pthread_mutex_unlock(&mu);
    return v;
}

int standin_message_count(int kind)
{
    int v;
    pthread_mutex_lock(&mu);
    v = kind >= 0 && kind < 128 ? counts[kind] : 0;
    pthread_mutex_unlock(&mu);
    return v;
}

void standin_reset(void)
{
    pthread_once(&once, init);
    pthread_mutex_lock(&mu);
    memset(table, 0xFF, sizeof table);
    memset(counts, 0, sizeof counts);
    pthread_mutex_unlock(&mu);
}
