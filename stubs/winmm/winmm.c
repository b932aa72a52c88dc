/*
 * Sound-device stand-in: replaces Windows' winmm.dll for NAudio's WaveOutEvent under Mono
 * (built as libwinmm.so beside AllaVia.exe). It implements the waveOut calls NAudio makes,
 * completes each buffer at once (NAudio polls its buffers every DesiredLatency, which paces
 * playback in real time) and appends what is played to the WAV file named by ALLAVIA_WAVEOUT.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define WHDR_DONE 0x1
#define WHDR_PREPARED 0x2
#define WHDR_INQUEUE 0x10
#define WAVE_FORMAT_QUERY 0x1

typedef struct
{
    char *data;
    uint32_t length, recorded;
    uintptr_t user;
    uint32_t flags, loops;
    void *next;
    uintptr_t reserved;
} WaveHdr;

#pragma pack(push, 2)
typedef struct
{
    uint16_t tag, channels;
    uint32_t rate, bytesPerSec;
    uint16_t blockAlign, bits, extra;
} WaveFmt;
#pragma pack(pop)

typedef struct
{
    FILE *file;
    long dataStart;       /* offset of the data chunk's payload */
    uint32_t dataBytes;   /* bytes in the data chunk */
    uint32_t played;      /* bytes since open or reset, for waveOutGetPosition */
    uint32_t volume;
    pthread_mutex_t lock;
} Device;

static void put32(FILE *f, long at, uint32_t v)
{
    fseek(f, at, SEEK_SET);
    fwrite(&v, 4, 1, f);
}

/* Opens the WAV file: appends to it when it holds the same format, else starts it anew. */
static void open_file(Device *d, const WaveFmt *fmt)
{
    const char *path = getenv("ALLAVIA_WAVEOUT");
    uint32_t fmtSize = 18 + fmt->extra;
    if (path == NULL || *path == 0)
        return;
    d->dataStart = 12 + 8 + fmtSize + 8;
    d->file = fopen(path, "r+b");
    if (d->file != NULL)
    {
        char head[256];
        size_t n = fread(head, 1, sizeof head, d->file);
        if (fmtSize <= 200 && n >= (size_t)d->dataStart && memcmp(head, "RIFF", 4) == 0
            && memcmp(head + 12, "fmt ", 4) == 0 && *(uint32_t *)(head + 16) == fmtSize
            && memcmp(head + 20, fmt, fmtSize) == 0 && memcmp(head + 20 + fmtSize, "data", 4) == 0)
        {
            fseek(d->file, 0, SEEK_END);
            d->dataBytes = (uint32_t)(ftell(d->file) - d->dataStart);
            return;
        }
        fclose(d->file);
    }
    d->file = fopen(path, "w+b");
    if (d->file == NULL)
        return;
    fwrite("RIFF\0\0\0\0WAVEfmt ", 1, 16, d->file);
    fwrite(&fmtSize, 4, 1, d->file);
    fwrite(fmt, 1, fmtSize, d->file);
    fwrite("data\0\0\0\0", 1, 8, d->file);
    d->dataBytes = 0;
}

static void fix_header(Device *d)
{
    put32(d->file, 4, (uint32_t)(d->dataStart - 8 + d->dataBytes));
    put32(d->file, d->dataStart - 4, d->dataBytes);
    fseek(d->file, 0, SEEK_END);
    fflush(d->file);
}

uint32_t waveOutGetNumDevs(void) { return 1; }

uint32_t waveOutOpen(Device **handle, uintptr_t device, const WaveFmt *fmt, uintptr_t callback,
                     uintptr_t instance, uint32_t flags)
{
    Device *d;
    if (flags & WAVE_FORMAT_QUERY)
        return 0;
    d = calloc(1, sizeof *d);
    d->volume = 0xFFFFFFFF;
    pthread_mutex_init(&d->lock, NULL);
    open_file(d, fmt);
    if (d->file != NULL)
        fix_header(d);
    *handle = d;
    return 0;
}

uint32_t waveOutPrepareHeader(Device *d, WaveHdr *h, uint32_t size)
{
    h->flags |= WHDR_PREPARED;
    return 0;
}

uint32_t waveOutUnprepareHeader(Device *d, WaveHdr *h, uint32_t size)
{
    h->flags &= ~WHDR_PREPARED;
    return 0;
}

/* Plays the buffer: appends it to the file and hands it back done. */
uint32_t waveOutWrite(Device *d, WaveHdr *h, uint32_t size)
{
    pthread_mutex_lock(&d->lock);
    if (d->file != NULL && h->length > 0)
    {
        fwrite(h->data, 1, h->length, d->file);
        d->dataBytes += h->length;
        fix_header(d);
    }
    d->played += h->length;
    h->flags = (h->flags & ~WHDR_INQUEUE) | WHDR_DONE;
    pthread_mutex_unlock(&d->lock);
    return 0;
}

uint32_t waveOutReset(Device *d)
{
    d->played = 0;
    return 0;
}

uint32_t waveOutPause(Device *d) { return 0; }
uint32_t waveOutRestart(Device *d) { return 0; }

uint32_t waveOutClose(Device *d)
{
    if (d->file != NULL)
        fclose(d->file);
    pthread_mutex_destroy(&d->lock);
    free(d);
    return 0;
}

uint32_t waveOutGetPosition(Device *d, uint32_t *mmtime, uint32_t size)
{
    mmtime[0] = 4; /* TIME_BYTES */
    mmtime[1] = d->played;
    return 0;
}

uint32_t waveOutSetVolume(Device *d, uint32_t volume)
{
    if (d != NULL)
        d->volume = volume;
    return 0;
}

uint32_t waveOutGetVolume(Device *d, uint32_t *volume)
{
    *volume = d != NULL ? d->volume : 0xFFFFFFFF;
    return 0;
}

uint32_t waveOutGetDevCaps(uintptr_t device, void *caps, uint32_t size)
{
    memset(caps, 0, size);
    ((uint16_t *)caps)[0] = 1; /* manufacturer */
    return 0;
}
