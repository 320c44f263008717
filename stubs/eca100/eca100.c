/*
 * Stand-in for the ECA100 USB device, for running ELNODOR under Mono on Linux.
 *
 * It is not the device and not Windows: it answers the Windows HID calls that TQUSB makes
 * (hid.dll, setupapi.dll, kernel32.dll, user32.dll) as one attached ECA100 would, and plays an
 * engine from a text file. The build puts it beside ELNODOR.exe as libhid.so, libsetupapi.so
 * and libuser32.so; Mono maps kernel32.dll into its own process, where the functions below are
 * found once libhid.so is loaded (or when the library is given with LD_PRELOAD).
 *
 * ECA100_ENGINE_FILE names the engine file. Without it no device is attached. One line per
 * engine cycle: the speed period (3 MHz counts per revolution), 720 pressure counts, and
 * optionally 720 auxiliary counts (numbers separated by spaces or commas). The lines are played
 * in turn and repeated, one message per cycle (two revolutions), at the speed the period gives.
 *
 * A message is 1444 bytes (720 big-endian pressure counts, then the period as 32-bit little
 * endian) or, after an output report with byte 1 = 0x02, 2884 bytes (720 big-endian pairs of
 * pressure and auxiliary count, then the period). It is sent as 65-byte input reports: report
 * id 0, message id (bit 7 set for the long form), part number, 62 bytes of payload.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define VENDOR_ID 0x1781
#define PRODUCT_ID 0x07E5
#define REPORT_LENGTH 65
#define PAYLOAD 62
#define SAMPLES 720
#define HANDLE_BASE 0x7ECA0000L
#define DEVICE_PATH "\\\\?\\hid#vid_1781&pid_07e5#eca100#{4d1e55b2-f16f-11cf-88cb-001111000030}"

/* Windows error codes, given back through errno (Mono reads errno for GetLastWin32Error). */
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_OPERATION_ABORTED 995
#define ERROR_NO_MORE_ITEMS 259

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { uint32_t cbSize; GUID guid; uint32_t flags; void *reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { uint32_t size; uint16_t vendorId, productId, version; } HIDD_ATTRIBUTES;

static const GUID hidGuid = { 0x4D1E55B2, 0xF16F, 0x11CF, { 0x88, 0xCB, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

typedef struct { uint32_t period; int hasAux; uint16_t pressure[SAMPLES]; uint16_t aux[SAMPLES]; } Cycle;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t wake = PTHREAD_COND_INITIALIZER;
static Cycle *cycles;
static int cycleCount, nextCycle;
static long handles;
static intptr_t reader;                     /* the handle last opened for reading */
static int dualChannel;
static uint8_t messageId;
static uint8_t message[2 * 2 * SAMPLES + 4];
static int messageBytes, nextPart = -1, lastPart;
static struct timespec due;

static const char *engine_file(void)
{
    const char *name = getenv("ECA100_ENGINE_FILE");
    return (name != NULL && name[0] != '\0') ? name : NULL;
}

static int is_handle(intptr_t h)
{
    return h > HANDLE_BASE && h <= HANDLE_BASE + handles;
}

/* Reads the engine file; returns the number of cycles, 0 when it can't be read. */
static int load_engine(const char *name)
{
    FILE *f = fopen(name, "r");
    if (f == NULL)
        return 0;
    free(cycles);
    cycles = NULL;
    cycleCount = 0;
    nextCycle = 0;
    char *line = NULL;
    size_t size = 0;
    while (getline(&line, &size, f) != -1) {
        long values[1 + 2 * SAMPLES];
        int n = 0;
        char *p = line, *end;
        while (n < 1 + 2 * SAMPLES) {
            while (*p == ' ' || *p == '\t' || *p == ',' || *p == ';')
                p++;
            long v = strtol(p, &end, 10);
            if (end == p)
                break;
            values[n++] = v;
            p = end;
        }
        if (n < 1 + SAMPLES)
            continue;                       /* not a cycle: blank line or comment */
        cycles = realloc(cycles, (cycleCount + 1) * sizeof(Cycle));
        Cycle *c = &cycles[cycleCount++];
        c->period = (uint32_t)values[0];
        c->hasAux = n >= 1 + 2 * SAMPLES;
        for (int i = 0; i < SAMPLES; i++) {
            c->pressure[i] = (uint16_t)values[1 + i];
            /* An auxiliary input with nothing given reads 0 V, the middle of the 12-bit range. */
            c->aux[i] = c->hasAux ? (uint16_t)values[1 + SAMPLES + i] : 2048;
        }
    }
    free(line);
    fclose(f);
    return cycleCount;
}

/* Builds the next cycle's message in the mode the host asked for. */
static void build_message(void)
{
    Cycle *c = &cycles[nextCycle];
    nextCycle = (nextCycle + 1) % cycleCount;
    int k = 0;
    for (int i = 0; i < SAMPLES; i++) {
        message[k++] = c->pressure[i] >> 8;
        message[k++] = c->pressure[i] & 0xFF;
        if (dualChannel) {
            message[k++] = c->aux[i] >> 8;
            message[k++] = c->aux[i] & 0xFF;
        }
    }
    for (int i = 0; i < 4; i++)
        message[k++] = (c->period >> (8 * i)) & 0xFF;
    messageBytes = k;
    messageId = (uint8_t)(((messageId + 1) & 0x7F) | (dualChannel ? 0x80 : 0));
    lastPart = (messageBytes - 1) / PAYLOAD;
    nextPart = 0;
    /* The next cycle is due two revolutions later: the period counts 3 MHz ticks per revolution. */
    long long ns = (long long)c->period * 2000 / 3;
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    due.tv_sec += ns / 1000000000;
    due.tv_nsec += ns % 1000000000;
    if (due.tv_nsec >= 1000000000) {
        due.tv_sec++;
        due.tv_nsec -= 1000000000;
    }
    if (due.tv_sec < now.tv_sec - 1)
        due = now;                          /* the host fell behind: don't catch up in a burst */
}

void HidD_GetHidGuid(GUID *guid)
{
    *guid = hidGuid;
}

unsigned char HidD_GetAttributes(intptr_t handle, HIDD_ATTRIBUTES *attributes)
{
    if (!is_handle(handle))
        return 0;
    attributes->vendorId = VENDOR_ID;
    attributes->productId = PRODUCT_ID;
    attributes->version = 0x0100;
    return 1;
}

void *SetupDiGetClassDevs(const GUID *guid, const char *enumerator, void *parent, uint32_t flags)
{
    return (void *)&hidGuid;
}

int SetupDiEnumDeviceInterfaces(void *set, void *info, const GUID *guid, uint32_t index, SP_DEVICE_INTERFACE_DATA *data)
{
    const char *file = engine_file();
    if (index != 0 || file == NULL || access(file, R_OK) != 0) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    data->guid = hidGuid;
    data->flags = 1;
    data->reserved = NULL;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(void *set, SP_DEVICE_INTERFACE_DATA *data, void *detail, uint32_t size, uint32_t *required, void *info)
{
    uint32_t needed = 4 + sizeof(DEVICE_PATH);
    if (required != NULL)
        *required = needed;
    if (detail == NULL || size < needed) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy((char *)detail + 4, DEVICE_PATH, sizeof(DEVICE_PATH));
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
    return 1;
}

intptr_t CreateFile(const char *name, uint32_t desiredAccess, uint32_t share, void *security, uint32_t disposition, uint32_t flags, void *template)
{
    const char *file = engine_file();
    if (file == NULL || strcmp(name, DEVICE_PATH) != 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return -1;
    }
    pthread_mutex_lock(&lock);
    intptr_t h = -1;
    /* GENERIC_READ: the host is about to read, so the engine file is read afresh. */
    if (!(desiredAccess & 0x80000000u) || load_engine(file) > 0)
        h = HANDLE_BASE + ++handles;
    if (desiredAccess & 0x80000000u) {
        reader = h;
        nextPart = -1;
        clock_gettime(CLOCK_REALTIME, &due);
    }
    pthread_mutex_unlock(&lock);
    if (h == -1)
        errno = ERROR_FILE_NOT_FOUND;
    return h;
}

/* An output report: byte 0 report id, byte 1 the channel mode (0x02 dual, 0x01 single). */
int WriteFile(intptr_t handle, const uint8_t *buffer, uint32_t length, uint32_t *written, void *overlapped)
{
    if (!is_handle(handle) || length < 2) {
        errno = is_handle(handle) ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE;
        return 0;
    }
    pthread_mutex_lock(&lock);
    dualChannel = buffer[1] == 0x02;
    pthread_mutex_unlock(&lock);
    *written = length;
    return 1;
}

/* Blocks until the next report is due, then gives as many whole input reports as fit. The
 * reports go to the handle last opened for reading: a read still waiting on an earlier one ends. */
int ReadFile(intptr_t handle, uint8_t *buffer, uint32_t length, uint32_t *read, void *overlapped)
{
    *read = 0;
    if (!is_handle(handle) || length < REPORT_LENGTH) {
        errno = is_handle(handle) ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE;
        return 0;
    }
    pthread_mutex_lock(&lock);
    while (*read + REPORT_LENGTH <= length) {
        if (handle != reader) {
            pthread_mutex_unlock(&lock);
            errno = ERROR_OPERATION_ABORTED;
            return 0;
        }
        if (nextPart < 0) {
            if (*read > 0)
                break;                      /* give what this message had before waiting */
            struct timespec now;
            clock_gettime(CLOCK_REALTIME, &now);
            if (now.tv_sec < due.tv_sec || (now.tv_sec == due.tv_sec && now.tv_nsec < due.tv_nsec)) {
                pthread_cond_timedwait(&wake, &lock, &due);
                continue;
            }
            build_message();
        }
        uint8_t *report = buffer + *read;
        int offset = nextPart * PAYLOAD;
        int bytes = messageBytes - offset < PAYLOAD ? messageBytes - offset : PAYLOAD;
        memset(report, 0, REPORT_LENGTH);
        report[1] = messageId;
        report[2] = (uint8_t)nextPart;
        memcpy(report + 3, message + offset, bytes);
        *read += REPORT_LENGTH;
        nextPart = nextPart == lastPart ? -1 : nextPart + 1;
    }
    pthread_mutex_unlock(&lock);
    return 1;
}

void *RegisterDeviceNotification(void *recipient, void *filter, uint32_t flags)
{
    if (recipient == NULL) {
        errno = ERROR_INVALID_PARAMETER;
        return NULL;
    }
    return (void *)&hidGuid;
}

int UnregisterDeviceNotification(void *notification)
{
    return 1;
}
