/*
 * STAND-IN for the native RFID module library that NurApiDotNet wraps (libNurApi.so / NurApi.dll).
 * It simulates one module per handle, for tests and tries without the hardware: its setup values
 * as last set, a few tags read from the file named by NURAPI_STUB_TAGS (one tag a line:
 * "EPC-hex TID-hex USER-hex"), writes, erases and block writes that change that memory,
 * permalock states, accessory sensors and an imager, scan channels, reflected power, EPC
 * enumeration and tag tracking. Notifications go through the registered callback when its state
 * changes (a sensor's config set, the imager aimed, a tag written). NURAPI_STUB_VERSION sets the
 * version it reports (default 190). Only the functions the wrapper calls; built by .ci/run:
 *   gcc -shared -fPIC -o stubs/nurapi/libNurApi.so stubs/nurapi/nurapi.c
 * The structs agree with the wrapper's sequential layouts (NurApiTypes.cs).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stddef.h>

#define OK 0
#define NOT_READY 2
#define INVALID_PARAMETER 5
#define NO_TAG 0x20
#define G2_TAG_RESP 0x40
#define MAX_WORDS 0xFF
#define MAX_TAGS 8

typedef struct { signed char min, max; } RssiFilter;
typedef struct { unsigned char mode; signed char threshold_dBm; } AutotuneSetup;
typedef struct {
    int linkFreq, rxDecoding, txLevel, txModulation, regionId, inventoryQ, inventorySession, inventoryRounds;
    int antennaMask, scanSingleTriggerTimeout, inventoryTriggerTimeout, selectedAntenna;
    unsigned int opFlags;
    int inventoryTarget, inventoryEpcLength;
    RssiFilter readRssiFilter, writeRssiFilter, inventoryRssiFilter;
    int readTO, writeTO, lockTO, killTO;
    int perAntPower[4], perAntOffset[4];
    unsigned int antennaMaskEx;
    AutotuneSetup autotune;
    int antPowerEx[32];
    int rxSensitivity, rfProfile;
} ModuleSetup;
typedef struct { unsigned char source, type, feature, mode; } SensorConfig;
typedef struct { unsigned int flags; int rangeLo, rangeHi; } SensorFilter;
typedef struct { int freq, rssi, rawiq; } ScanChannelInfo;
typedef struct { int iPart, qPart, div; unsigned int freqKhz; } ReflectedPowerInfo;
typedef struct {
    unsigned short txLen, rxLen;
    unsigned int rxTimeout, asWrite, appendHandle, xorRN16, txOnly, noTxCRC, noRxCRC, txCRC5, rxLenUnknown, rxStripHandle;
    unsigned char bitBuffer[128];
} CustomExchangeParams;
typedef struct { int antenna, bitLength; unsigned int startValue; } EPCEnumInfo;
typedef struct { unsigned int bank, startAddr, range; unsigned short wMask[MAX_WORDS]; } PermalockParam;
typedef struct { int nBlocks; unsigned short lockStates[MAX_WORDS]; } PermalockResp;
typedef struct {
    int changedEvents, visible; float X, Y; int sector, prevSector, firstTTIOReadSource, secondTTIOReadSource, directionTTIO;
    unsigned int lastSeenTime, lastUpdateTime; int rssi, maxRssi, maxScaledRssi, maxRssiAnt, epcLen;
    unsigned char epc[64];
    int antennaRssi[32], antennaScaledRssi[32];
} TagTrackingTag;

typedef void (*NotificationCallback)(void *h, unsigned int timestamp, int type, int status, void *data, int len);
typedef void (*SensorCallback)(void *h, SensorConfig *cfg, int size);

typedef struct {
    unsigned char bank[4][64]; /* reserved (kill, access password), EPC (CRC, PC, EPC), TID, user */
    int size[4];
    int epcLen, changed;
    unsigned short permalock[4][MAX_WORDS];
} Tag;

typedef struct {
    ModuleSetup setup;
    Tag tags[MAX_TAGS];
    int tagCount;
    NotificationCallback notify;
    unsigned int clock;
    SensorConfig sensors[2];
    SensorFilter filters[2];
    int range, aim, carrier, enumerating, useBlockWrite, baudSetting, realBaud, period, savedPeriod;
    unsigned int enumNext, gridAntennas, commTimeout;
    char mode;
} Module;

static int hexval(char c) { return c <= '9' ? c - '0' : (c | 0x20) - 'a' + 10; }
static int parsehex(const char *s, unsigned char *out, int max)
{
    int n = 0;
    while (s[0] && s[1] && n < max && s[0] != ' ' && s[0] != '\n') { out[n++] = (unsigned char)(hexval(s[0]) << 4 | hexval(s[1])); s += 2; }
    return n;
}

static void load_tags(Module *m)
{
    const char *path = getenv("NURAPI_STUB_TAGS");
    char line[512];
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f) return;
    while (m->tagCount < MAX_TAGS && fgets(line, sizeof line, f)) {
        Tag *t = &m->tags[m->tagCount];
        char *p = line, *fields[3] = { 0 };
        int i;
        for (i = 0; i < 3 && p; i++) { while (*p == ' ') p++; fields[i] = p; p = strchr(p, ' '); }
        if (!fields[0] || !*fields[0] || *fields[0] == '\n') continue;
        memset(t, 0, sizeof *t);
        t->size[0] = 8;
        t->epcLen = parsehex(fields[0], t->bank[1] + 4, 60);
        t->bank[1][2] = (unsigned char)((t->epcLen / 2) << 3);
        t->size[1] = 4 + t->epcLen;
        t->size[2] = fields[1] ? parsehex(fields[1], t->bank[2], 64) : 0;
        t->size[3] = fields[2] ? parsehex(fields[2], t->bank[3], 64) : 0;
        m->tagCount++;
    }
    fclose(f);
}

static void notify(Module *m, int type, void *data, int len)
{
    if (m->notify) m->notify(m, ++m->clock, type, OK, data, len);
}

/* A tag's memory changed: tag tracking reports the change and a scan. */
static void tag_changed(Module *m, Tag *t)
{
    int change[2] = { 1, 1 }, scan[2] = { 0, m->tagCount };
    t->changed = 1;
    notify(m, 2, change, sizeof change);
    notify(m, 3, scan, sizeof scan);
}

static int bit_of(const unsigned char *mem, int bit) { return mem[bit / 8] >> (7 - bit % 8) & 1; }

/* The tag whose bank sBank holds mask at bit address sAddress; NULL when none does. */
static Tag *singulate(Module *m, int sBank, unsigned int sAddress, int bits, const unsigned char *mask)
{
    int i, b;
    for (i = 0; i < m->tagCount; i++) {
        Tag *t = &m->tags[i];
        if (sBank < 0 || sBank > 3 || (int)sAddress + bits > t->size[sBank] * 8) continue;
        for (b = 0; b < bits && bit_of(t->bank[sBank], sAddress + b) == bit_of(mask, b); b++);
        if (b == bits) return t;
    }
    return NULL;
}

static Tag *by_epc(Module *m, const unsigned char *epc, unsigned int len) { return singulate(m, 1, 32, (int)len * 8, epc); }
static Tag *first_tag(Module *m) { return m->tagCount ? &m->tags[0] : NULL; }

static int write_words(Module *m, Tag *t, int bank, unsigned int wordAddress, const unsigned char *data, int bytes)
{
    if (!t) return NO_TAG;
    if (bank < 0 || bank > 3 || bytes < 0 || (int)wordAddress * 2 + bytes > t->size[bank]) return G2_TAG_RESP;
    memcpy(t->bank[bank] + wordAddress * 2, data, (size_t)bytes);
    tag_changed(m, t);
    return OK;
}

void *NurApiCreate(void)
{
    Module *m = calloc(1, sizeof(Module));
    int i;
    m->setup.txLevel = 0; m->setup.inventoryQ = 4; m->setup.antennaMask = 1; m->setup.antennaMaskEx = 1;
    for (i = 0; i < 4; i++) m->setup.perAntPower[i] = -1;
    m->sensors[0] = (SensorConfig){ 1, 3, 1, 0 };
    m->sensors[1] = (SensorConfig){ 2, 1, 0, 0 };
    m->range = 1234; m->mode = 'A'; m->realBaud = 115200; m->commTimeout = 3; m->gridAntennas = 1;
    load_tags(m);
    return m;
}

int NurApiGetDllVersion(int *version)
{
    const char *v = getenv("NURAPI_STUB_VERSION");
    *version = v ? atoi(v) : 190;
    return OK;
}

int NurApiSetNotificationCallback(Module *m, NotificationCallback cb) { m->notify = cb; return OK; }

int NurApiCustomCmd(Module *m, int cmd, const unsigned char *in, int inLen, unsigned char *out, int outSize, int *outLen)
{
    if (inLen + 1 > outSize) return INVALID_PARAMETER;
    out[0] = (unsigned char)cmd;
    if (inLen) memcpy(out + 1, in, (size_t)inLen);
    *outLen = inLen + 1;
    return OK;
}

int NurApiGetBaudrate(Module *m, int *setting) { *setting = m->baudSetting; return OK; }
int NurApiSetBaudrate(Module *m, int setting) { if (setting < 0 || setting > 6) return INVALID_PARAMETER; m->baudSetting = setting; return OK; }
int NurApiGetRealBaudrate(Module *m, int *baud) { *baud = m->realBaud; return OK; }
int NurApiSetRealBaudrate(Module *m, int baud) { if (baud < 9600 || baud > 1000000) return INVALID_PARAMETER; m->realBaud = baud; return OK; }
int NurApiGetInventoryPeriod(Module *m, int *period) { *period = m->period; return OK; }
int NurApiSetInventoryPeriod(Module *m, int period, int save) { if (period < 0) return INVALID_PARAMETER; m->period = period; if (save) m->savedPeriod = period; return OK; }
int NurApiGetEnabledGridAntennas(Module *m, unsigned int *mask) { *mask = m->gridAntennas; return OK; }
int NurApiSetEnabledGridAntennas(Module *m, unsigned int mask) { if (!mask) return INVALID_PARAMETER; m->gridAntennas = mask; return OK; }

int NurAccImagerAIM(Module *m, int aim)
{
    unsigned char event[2] = { 1, (unsigned char)(aim != 0) };
    m->aim = aim;
    notify(m, 1, event, sizeof event);
    return OK;
}

int NurAccImagerCmd(Module *m, const unsigned char *cmd, int cmdLen, int imager, unsigned char *resp, int *respLen)
{
    const char *prefix = imager == 1 ? "2D:" : "1D:";
    if (imager < 0 || imager > 1 || cmdLen + 3 > *respLen) return INVALID_PARAMETER;
    memcpy(resp, prefix, 3);
    memcpy(resp + 3, cmd, (size_t)cmdLen);
    *respLen = cmdLen + 3;
    return OK;
}

int NurAccImagerSaveConfig(Module *m, int imager) { return imager < 0 || imager > 1 ? INVALID_PARAMETER : OK; }

int NurAccSensorEnumerate(Module *m, SensorCallback cb)
{
    int i;
    for (i = 0; i < 2; i++) { SensorConfig c = m->sensors[i]; cb(m, &c, sizeof c); }
    return OK;
}

static int sensor_index(int source) { return source == 1 ? 0 : source == 2 ? 1 : -1; }

int NurAccSensorSetConfig(Module *m, SensorConfig *cfg, int size)
{
    int i = sensor_index(cfg->source);
    unsigned char changed[3] = { 2, cfg->source, 0 };
    if (i < 0 || size != (int)sizeof(SensorConfig)) return INVALID_PARAMETER;
    m->sensors[i].mode = cfg->mode;
    *cfg = m->sensors[i];
    notify(m, 1, changed, sizeof changed);
    if (m->sensors[i].type == 3) {
        unsigned char data[6] = { 3, cfg->source };
        memcpy(data + 2, &m->range, 4);
        notify(m, 1, data, sizeof data);
    }
    return OK;
}

int NurAccSensorGetConfig(Module *m, SensorConfig *cfg, int size)
{
    int i = sensor_index(cfg->source);
    if (i < 0 || size != (int)sizeof(SensorConfig)) return INVALID_PARAMETER;
    *cfg = m->sensors[i];
    return OK;
}

int NurAccSensorSetFilter(Module *m, unsigned char source, SensorFilter *f, int size)
{
    int i = sensor_index(source);
    if (i < 0 || size != (int)sizeof(SensorFilter) || f->rangeLo > f->rangeHi) return INVALID_PARAMETER;
    m->filters[i] = *f;
    return OK;
}

int NurAccSensorGetFilter(Module *m, unsigned char source, SensorFilter *f, int size)
{
    int i = sensor_index(source);
    if (i < 0 || size != (int)sizeof(SensorFilter)) return INVALID_PARAMETER;
    *f = m->filters[i];
    return OK;
}

int NurAccSensorGetValue(Module *m, unsigned char source, unsigned char *type, unsigned char *value, int size)
{
    int i = sensor_index(source);
    if (i < 0 || size < 5) return INVALID_PARAMETER;
    *type = m->sensors[i].type;
    value[0] = source;
    memcpy(value + 1, &m->range, 4);
    return OK;
}

static int program(const char *fname)
{
    FILE *f = fopen(fname, "rb");
    if (!f) return INVALID_PARAMETER;
    fclose(f);
    return OK;
}
int NurApiProgramSmartFile(Module *m, const char *f) { return program(f); }
int NurApiProgramAppFile(Module *m, const char *f) { return program(f); }
int NurApiProgramBootloaderFile(Module *m, const char *f) { return program(f); }
int NurApiProgramSecChipFile(Module *m, const char *f) { return program(f); }

int NurApiGetMode(Module *m, char *mode) { *mode = m->mode; return OK; }
int NurApiEnterBoot(Module *m) { m->mode = 'B'; return OK; }
int NurApiModuleRestart(Module *m) { m->mode = 'A'; m->carrier = 0; m->period = m->savedPeriod; return OK; }
int NurApiContCarrier(Module *m, const unsigned char *data, unsigned int len) { if (m->carrier || !len) return NOT_READY; m->carrier = 1; return OK; }
int NurApiStopContCarrier(Module *m) { if (!m->carrier) return NOT_READY; m->carrier = 0; return OK; }

int NurApiScanChannels(Module *m, ScanChannelInfo *info, unsigned int *count)
{
    unsigned int i, n = *count < 4 ? *count : 4;
    for (i = 0; i < n; i++) {
        info[i].freq = 865700 + 600 * (int)i;
        info[i].rssi = -90 + (int)i - m->setup.txLevel;
        info[i].rawiq = info[i].freq / 100;
    }
    *count = n;
    return OK;
}

static void reflected(Module *m, unsigned int freq, ReflectedPowerInfo *info)
{
    info->iPart = 100 + m->setup.txLevel;
    info->qPart = (int)(freq % 1000);
    info->div = 1000;
    info->freqKhz = freq;
}
int NurApiGetReflectedPower(Module *m, ReflectedPowerInfo *info) { reflected(m, 866900, info); return OK; }
int NurApiGetReflectedPowerFreq(Module *m, unsigned int freq, ReflectedPowerInfo *info)
{
    if (freq < 840000 || freq > 960000) return INVALID_PARAMETER;
    reflected(m, freq, info);
    return OK;
}
int NurApiGetReflectedPowerValue(Module *m, unsigned int freq, int *dBmx1000)
{
    if (freq < 840000 || freq > 960000) return INVALID_PARAMETER;
    *dBmx1000 = -20000 - (int)(freq % 1000) + 100 * m->setup.txLevel;
    return OK;
}

int NurApiGetCommTimeout(Module *m, unsigned int *timeout) { *timeout = m->commTimeout; return 1; }
int NurApiSetCommTimeout(Module *m, unsigned int timeout) { if (timeout > 60) return INVALID_PARAMETER; m->commTimeout = timeout; return OK; }

/* One setup field a flag bit selects, in SetupSelect's bit order. */
static const struct { size_t offset, size; } fields[] = {
#define F(name) { offsetof(ModuleSetup, name), sizeof(((ModuleSetup *)0)->name) }
    F(linkFreq), F(rxDecoding), F(txLevel), F(txModulation), F(regionId), F(inventoryQ), F(inventorySession),
    F(inventoryRounds), F(antennaMask), F(scanSingleTriggerTimeout), F(inventoryTriggerTimeout), F(selectedAntenna),
    F(opFlags), F(inventoryTarget), F(inventoryEpcLength), F(readRssiFilter), F(writeRssiFilter), F(inventoryRssiFilter),
    F(readTO), F(writeTO), F(lockTO), F(killTO), F(perAntPower), F(perAntOffset), F(antennaMaskEx), F(autotune),
    F(antPowerEx), F(rxSensitivity), F(rfProfile),
#undef F
};
#define FIELD_COUNT (int)(sizeof fields / sizeof fields[0])

static void copy_fields(unsigned int flags, void *to, const void *from)
{
    int i;
    for (i = 0; i < FIELD_COUNT; i++)
        if (flags & (1u << i)) memcpy((char *)to + fields[i].offset, (const char *)from + fields[i].offset, fields[i].size);
}

int NurApiSetModuleSetup(Module *m, unsigned int flags, ModuleSetup *s, unsigned int size)
{
    int i;
    if (size != sizeof(ModuleSetup) || flags >> FIELD_COUNT) return INVALID_PARAMETER;
    if ((flags & 1u << 2) && (s->txLevel < 0 || s->txLevel > 19)) return INVALID_PARAMETER;
    if (flags & 1u << 22)
        for (i = 0; i < 4; i++) if (s->perAntPower[i] < -1 || s->perAntPower[i] > 19) return INVALID_PARAMETER;
    copy_fields(flags, &m->setup, s);
    return OK;
}

int NurApiGetModuleSetup(Module *m, unsigned int flags, ModuleSetup *s, unsigned int size)
{
    if (size != sizeof(ModuleSetup) || flags >> FIELD_COUNT) return INVALID_PARAMETER;
    copy_fields(flags, s, &m->setup);
    return OK;
}

int NurApiSetUseBlockWrite(Module *m, int val) { m->useBlockWrite = val; return OK; }
int NurApiGetUseBlockWrite(Module *m, int *val) { *val = m->useBlockWrite; return OK; }
int NurApiDisableCustomReselect(Module *m) { return OK; }

/* A custom write writes the buffer to the bank like a write; cmdBits and bankBits only shape the command. */
int NurApiCustomWriteSingulatedTag32(Module *m, unsigned int wrCmd, unsigned char cmdBits, unsigned int wrBank, unsigned char bankBits,
    unsigned int passwd, int secured, unsigned char sBank, unsigned int sAddress, int sMaskBits, const unsigned char *sMask,
    unsigned int wrAddress, int wrByteCount, const unsigned char *wrBuffer)
{
    return write_words(m, singulate(m, sBank, sAddress, sMaskBits, sMask), (int)wrBank, wrAddress, wrBuffer, wrByteCount);
}
int NurApiCustomWriteTag32(Module *m, unsigned int wrCmd, unsigned char cmdBits, unsigned int wrBank, unsigned char bankBits,
    unsigned int passwd, int secured, unsigned int wrAddress, int wrByteCount, const unsigned char *wrBuffer)
{
    return write_words(m, first_tag(m), (int)wrBank, wrAddress, wrBuffer, wrByteCount);
}
int NurApiCustomWriteTagByEPC(Module *m, unsigned int wrCmd, unsigned char cmdBits, unsigned int wrBank, unsigned char bankBits,
    unsigned int passwd, int secured, const unsigned char *epc, unsigned int epcLen, unsigned int wrAddress, int wrByteCount,
    const unsigned char *wrBuffer)
{
    return write_words(m, by_epc(m, epc, epcLen), (int)wrBank, wrAddress, wrBuffer, wrByteCount);
}

/* The tag answers with the bits it was sent, inverted; a first byte of FF makes it answer with an error. */
static int exchange(Tag *t, CustomExchangeParams *p, unsigned char *resp, int *respLen)
{
    int i, bytes = (p->txLen + 7) / 8;
    if (!t) return NO_TAG;
    if (p->txLen == 0 || bytes > 128) return INVALID_PARAMETER;
    *respLen = p->txOnly ? 0 : bytes;
    for (i = 0; i < *respLen; i++) resp[i] = (unsigned char)~p->bitBuffer[i];
    return p->bitBuffer[0] == 0xFF ? G2_TAG_RESP : OK;
}
int NurApiCustomExchangeSingulated32(Module *m, unsigned int passwd, int secured, unsigned char sBank, unsigned int sAddress,
    int sMaskBits, const unsigned char *sMask, CustomExchangeParams *p, unsigned char *resp, int *respLen)
{
    return exchange(singulate(m, sBank, sAddress, sMaskBits, sMask), p, resp, respLen);
}
int NurApiCustomExchangeByEPC(Module *m, unsigned int passwd, int secured, const unsigned char *epc, unsigned int epcLen,
    CustomExchangeParams *p, unsigned char *resp, int *respLen)
{
    return exchange(by_epc(m, epc, epcLen), p, resp, respLen);
}
int NurApiCustomExchange32(Module *m, unsigned int passwd, int secured, CustomExchangeParams *p, unsigned char *resp, int *respLen)
{
    return exchange(first_tag(m), p, resp, respLen);
}

int NurApiEraseSingulatedTag32(Module *m, unsigned int passwd, int secured, unsigned char sBank, unsigned int sAddress,
    int sMaskBits, const unsigned char *sMask, unsigned char erBank, unsigned int erAddress, unsigned char erWordCount)
{
    unsigned char zeros[128] = { 0 };
    return write_words(m, singulate(m, sBank, sAddress, sMaskBits, sMask), erBank, erAddress, zeros, erWordCount * 2);
}

static int block_write(Module *m, Tag *t, unsigned char bank, unsigned int address, int bytes, const unsigned char *data, unsigned char blSize)
{
    if (blSize == 0 || bytes % (blSize * 2)) return INVALID_PARAMETER;
    return write_words(m, t, bank, address, data, bytes);
}
int NurApiBlockWriteSingulatedTag32(Module *m, unsigned int passwd, int secured, unsigned char sBank, unsigned int sAddress,
    int sMaskBits, const unsigned char *sMask, unsigned char wrBank, unsigned int wrAddress, int bytes, const unsigned char *data,
    unsigned char blSize)
{
    return block_write(m, singulate(m, sBank, sAddress, sMaskBits, sMask), wrBank, wrAddress, bytes, data, blSize);
}
int NurApiBlockWriteByEPC(Module *m, unsigned int passwd, int secured, const unsigned char *epc, unsigned int epcLen,
    unsigned char wrBank, unsigned int wrAddress, int bytes, const unsigned char *data, unsigned char blSize)
{
    return block_write(m, by_epc(m, epc, epcLen), wrBank, wrAddress, bytes, data, blSize);
}
int NurApiBlockWriteTag32(Module *m, unsigned int passwd, int secured, unsigned char wrBank, unsigned int wrAddress, int bytes,
    const unsigned char *data, unsigned char blSize)
{
    return block_write(m, first_tag(m), wrBank, wrAddress, bytes, data, blSize);
}

/* Each tag gets an EPC whose last bitLength bits count up from startValue. */
int NurApiStartEPCEnumeration(Module *m, EPCEnumInfo *info)
{
    int i, b;
    if (m->enumerating) return NOT_READY;
    if (info->bitLength < 1 || info->bitLength > 32) return INVALID_PARAMETER;
    m->enumerating = 1;
    m->enumNext = info->startValue;
    for (i = 0; i < m->tagCount; i++, m->enumNext++) {
        Tag *t = &m->tags[i];
        unsigned char *epc = t->bank[1] + 4;
        for (b = 0; b < info->bitLength; b++) {
            int bit = t->epcLen * 8 - 1 - b;
            epc[bit / 8] = (unsigned char)((epc[bit / 8] & ~(0x80 >> bit % 8)) | ((m->enumNext >> b & 1) << (7 - bit % 8)));
        }
        tag_changed(m, t);
    }
    return OK;
}
int NurApiStopEPCEnumeration(Module *m) { if (!m->enumerating) return NOT_READY; m->enumerating = 0; return OK; }

static int read_permalock(Tag *t, PermalockParam *p, PermalockResp *r)
{
    unsigned int i;
    if (!t) return NO_TAG;
    if (p->bank > 3 || p->startAddr + p->range > MAX_WORDS) return INVALID_PARAMETER;
    r->nBlocks = (int)p->range;
    for (i = 0; i < p->range; i++) r->lockStates[i] = t->permalock[p->bank][p->startAddr + i];
    return OK;
}
static int permalock(Tag *t, PermalockParam *p)
{
    unsigned int i;
    if (!t) return NO_TAG;
    if (p->bank > 3 || p->startAddr + p->range > MAX_WORDS) return INVALID_PARAMETER;
    for (i = 0; i < p->range; i++) t->permalock[p->bank][p->startAddr + i] |= p->wMask[i];
    return OK;
}
int NurApiReadPermalock(Module *m, unsigned int pw, int sec, PermalockParam *p, PermalockResp *r) { return read_permalock(first_tag(m), p, r); }
int NurApiReadPermalockByEPC(Module *m, unsigned int pw, int sec, const unsigned char *epc, unsigned int len, PermalockParam *p, PermalockResp *r)
{
    return read_permalock(by_epc(m, epc, len), p, r);
}
int NurApiReadPermalockSingulated32(Module *m, unsigned int pw, int sec, unsigned char sBank, unsigned int sAddress, int bits,
    const unsigned char *mask, PermalockParam *p, PermalockResp *r)
{
    return read_permalock(singulate(m, sBank, sAddress, bits, mask), p, r);
}
int NurApiPermalock(Module *m, unsigned int pw, int sec, PermalockParam *p) { return permalock(first_tag(m), p); }
int NurApiPermalockByEPC(Module *m, unsigned int pw, int sec, const unsigned char *epc, unsigned int len, PermalockParam *p)
{
    return permalock(by_epc(m, epc, len), p);
}
int NurApiPermalockSingulated32(Module *m, unsigned int pw, int sec, unsigned char sBank, unsigned int sAddress, int bits,
    const unsigned char *mask, PermalockParam *p)
{
    return permalock(singulate(m, sBank, sAddress, bits, mask), p);
}

/* The tags whose memory changed (events != 0) or all tags; entries of entrySize bytes. */
int NurApiTagTrackingGetTags(Module *m, int events, void *buffer, int *count, int entrySize)
{
    int i, n = 0, capacity = *count;
    if (entrySize < (int)offsetof(TagTrackingTag, antennaRssi) || entrySize > (int)sizeof(TagTrackingTag)) return INVALID_PARAMETER;
    for (i = 0; i < m->tagCount; i++) {
        Tag *t = &m->tags[i];
        TagTrackingTag tt;
        if (events && !t->changed) continue;
        if (buffer) {
            if (n >= capacity) break;
            memset(&tt, 0, sizeof tt);
            tt.changedEvents = events;
            tt.visible = 1;
            tt.rssi = -50 - i;
            tt.maxRssi = tt.rssi;
            tt.lastSeenTime = tt.lastUpdateTime = m->clock;
            tt.epcLen = t->epcLen;
            memcpy(tt.epc, t->bank[1] + 4, (size_t)t->epcLen);
            tt.antennaRssi[0] = tt.rssi;
            memcpy((char *)buffer + n * entrySize, &tt, (size_t)entrySize);
            t->changed = 0;
        }
        n++;
    }
    *count = n;
    return OK;
}
