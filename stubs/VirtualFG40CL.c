/*
 * Stand-in for VirtualFG40CL.dll, the frame grabber's native driver, and its two cameras, which
 * can't be had here. Written from the declarations and comments of src/VirtualFG40CL.cs alone;
 * stubs/VirtualFG40CL.targets builds it beside the wrapper.
 */
#include <stdarg.h>
#include <stdio.h>
#include <string.h>

enum { MCAM_ERR_SUCCESS = 0, MCAM_ERR_INVALID_BUFFER_SIZE = -1, MCAM_ERR_INVALID_HANDLE = -2,
    MCAM_ERR_INVALID_ID = -3, MCAM_ERR_ACCESS_DENIED = -4, MCAM_ERR_INVALID_PARAMETER = -7,
    MCAM_ERR_INVALID_ADDRESS = -10, MCAM_ERR_NOT_OPEN_DEVICE = -1000, MCAM_ERR_NO_SYSTEM = -1001,
    MCAM_ERR_NO_DEVICE = -1002 };

/* Device i is on port i. Nodes up to PixelFormat keep an int in reg, ExposureTime aside. */
enum { COUNT = 2, WIDTH = 0, HEIGHT, EXPOSURE_TIME, REVERSE_X, ACQUISITION_STATUS, PIXEL_FORMAT,
    DEVICE_MODEL_NAME, DEVICE_SERIAL_NUMBER, ACQUISITION_START, ACQUISITION_STOP, NODES, ENTRIES = 3 };
static const char *const ports[COUNT] = { "Port0", "Port1" };
static const char *const devices[COUNT] = { "Camera0", "Camera1" };
static const char *const nodes[NODES] = { "Width", "Height", "ExposureTime", "ReverseX",
    "AcquisitionStatus", "PixelFormat", "DeviceModelName", "DeviceSerialNumber",
    "AcquisitionStart", "AcquisitionStop" };
static const char *const kinds[NODES] = { "integer", "integer", "float", "boolean", "boolean",
    "enumeration", "string", "string", "command", "command" };
static const int ranges[2][3] = { { 8, 2048, 8 }, { 1, 1536, 1 } }; /* min, max, increment */
static const int defaults[PIXEL_FORMAT + 1] = { 1024, 768 };
static const char *const entries[ENTRIES] = { "Mono8", "Mono10", "Mono12" };
static const int entryValues[ENTRIES] = { 0x01080001, 0x01100003, 0x01100005 };
static const double exposureMin = 10.0, exposureMax = 1000000.0;

static int started, connected[COUNT], reg[COUNT][PIXEL_FORMAT + 1], lastCode;
static double exposureTime[COUNT];
static char lastText[160];

static int fail(int code, const char *format, ...)
{
    va_list args;
    va_start(args, format);
    vsnprintf(lastText, sizeof lastText, format, args);
    va_end(args);
    return lastCode = code;
}

#define SYSTEM if (!started) return fail(MCAM_ERR_NO_SYSTEM, "the system is not started")

/* Writes s with its NUL if it fits in *size bytes; *size becomes the length with the NUL. */
static int out(const char *s, char *buffer, unsigned *size)
{
    unsigned need = strlen(s) + 1, have = *size;
    *size = need;
    if (have < need) /* GetLastError keeps the error it reports, so it can be asked again */
        return s == lastText ? MCAM_ERR_INVALID_BUFFER_SIZE
            : fail(MCAM_ERR_INVALID_BUFFER_SIZE, "%u bytes are too few for %u", have, need);
    memcpy(buffer, s, need);
    return MCAM_ERR_SUCCESS;
}

static int handle(int h)
{
    SYSTEM;
    if (h < 1 || h > COUNT)
        return fail(MCAM_ERR_INVALID_HANDLE, "handle %d was never given out", h);
    if (!connected[h - 1])
        return fail(MCAM_ERR_NOT_OPEN_DEVICE, "%s is not connected", devices[h - 1]);
    return MCAM_ERR_SUCCESS;
}

/* The index of the node of that name and kind, or a failure code; write asks for a writable one. */
static int node(int h, const char *name, const char *kind, int write)
{
    int n = handle(h);
    if (n)
        return n;
    while (n < NODES && (strcmp(nodes[n], name) || strcmp(kinds[n], kind)))
        n++;
    if (n == NODES)
        return fail(MCAM_ERR_INVALID_ADDRESS, "%s: no %s node of that name", name, kind);
    if (write && (n == ACQUISITION_STATUS
            || (reg[h - 1][ACQUISITION_STATUS] && (n == WIDTH || n == HEIGHT || n == PIXEL_FORMAT))))
        return fail(MCAM_ERR_ACCESS_DENIED, "%s: not writable now", name);
    return n;
}

/* Declares n, the node of the call's hDevice and NodeName, and returns a failure. */
#define NODE(kind, write) int n = node(hDevice, NodeName, kind, write); if (n < 0) return n
#define ENTRY NODE("enumeration", 0); if (EntryIdx < 0 || EntryIdx >= ENTRIES) \
    return fail(MCAM_ERR_INVALID_PARAMETER, "%s: entry %d is out of range", NodeName, EntryIdx)

int ST_InitSystem(void) { started = 1; return MCAM_ERR_SUCCESS; }
int ST_IsInitSystem(int *pFlag) { *pFlag = started; return MCAM_ERR_SUCCESS; }

int ST_FreeSystem(void)
{
    SYSTEM;
    memset(connected, 0, sizeof connected);
    started = 0;
    return MCAM_ERR_SUCCESS;
}

static int count(unsigned *pNum) { SYSTEM; *pNum = COUNT; return MCAM_ERR_SUCCESS; }

static int id(const char *const *ids, unsigned idx, char *pID, unsigned *pSize)
{
    SYSTEM;
    if (idx >= COUNT)
        return fail(MCAM_ERR_INVALID_ID, "index %u is past the count of %d", idx, COUNT);
    return out(ids[idx], pID, pSize);
}

int ST_GetPortIDNum(unsigned *pPortIDNum) { return count(pPortIDNum); }
int ST_GetPortID(unsigned portIdx, char *pPortID, unsigned *pSize) { return id(ports, portIdx, pPortID, pSize); }
int ST_GetDeviceIDNum(unsigned *pDeviceIDNum) { return count(pDeviceIDNum); }
int ST_GetDeviceID(unsigned deviceIdx, char *pDeviceID, unsigned *pSize) { return id(devices, deviceIdx, pDeviceID, pSize); }

static int connect(int *hDevice, unsigned p, unsigned d)
{
    if (p != d)
        return fail(MCAM_ERR_NO_DEVICE, "no %s on %s", devices[d], ports[p]);
    if (connected[d])
        return fail(MCAM_ERR_ACCESS_DENIED, "%s is already connected", devices[d]);
    connected[d] = 1;
    memcpy(reg[d], defaults, sizeof defaults);
    exposureTime[d] = 10000.0;
    *hDevice = d + 1;
    return MCAM_ERR_SUCCESS;
}

int ST_ConnectDevice(int *hDevice, const char *pPortID, const char *pDeviceID)
{
    int p = 0, d = 0;
    SYSTEM;
    while (p < COUNT && strcmp(ports[p], pPortID))
        p++;
    while (d < COUNT && strcmp(devices[d], pDeviceID))
        d++;
    if (p == COUNT || d == COUNT)
        return fail(MCAM_ERR_NO_DEVICE, "no %s on %s", pDeviceID, pPortID);
    return connect(hDevice, p, d);
}

int ST_ConnectDeviceIdx(int *hDevice, unsigned pPortIdx, unsigned pDeviceIdx)
{
    SYSTEM;
    if (pPortIdx >= COUNT || pDeviceIdx >= COUNT)
        return fail(MCAM_ERR_INVALID_ID, "index %u is past the count of %d",
            pPortIdx >= COUNT ? pPortIdx : pDeviceIdx, COUNT);
    return connect(hDevice, pPortIdx, pDeviceIdx);
}

int ST_DisconnectDevice(int hDevice)
{
    int r = handle(hDevice);
    if (!r)
        connected[hDevice - 1] = 0;
    return r;
}

int ST_SetIntReg(int hDevice, const char *NodeName, int val)
{
    NODE("integer", 1);
    if (val < ranges[n][0] || val > ranges[n][1] || (val - ranges[n][0]) % ranges[n][2])
        return fail(MCAM_ERR_INVALID_PARAMETER, "%s: %d is out of range or increment", NodeName, val);
    reg[hDevice - 1][n] = val;
    return MCAM_ERR_SUCCESS;
}

int ST_GetIntReg(int hDevice, const char *NodeName, int *pVal)
{
    NODE("integer", 0);
    *pVal = reg[hDevice - 1][n];
    return MCAM_ERR_SUCCESS;
}

int ST_GetIntRegRange(int hDevice, const char *NodeName, int *pMin, int *pMax, int *pInc)
{
    NODE("integer", 0);
    *pMin = ranges[n][0];
    *pMax = ranges[n][1];
    *pInc = ranges[n][2];
    return MCAM_ERR_SUCCESS;
}

int ST_SetFloatReg(int hDevice, const char *NodeName, double fVal)
{
    NODE("float", 1);
    if (!(fVal >= exposureMin && fVal <= exposureMax))
        return fail(MCAM_ERR_INVALID_PARAMETER, "%s: %g is out of range", NodeName, fVal);
    exposureTime[hDevice - 1] = fVal;
    return MCAM_ERR_SUCCESS;
}

int ST_GetFloatReg(int hDevice, const char *NodeName, double *pFval)
{
    NODE("float", 0);
    *pFval = exposureTime[hDevice - 1];
    return MCAM_ERR_SUCCESS;
}

int ST_GetFloatRegRange(int hDevice, const char *NodeName, double *pMin, double *pMax)
{
    NODE("float", 0);
    *pMin = exposureMin;
    *pMax = exposureMax;
    return MCAM_ERR_SUCCESS;
}

int ST_SetBoolReg(int hDevice, const char *NodeName, int bVal)
{
    NODE("boolean", 1);
    reg[hDevice - 1][n] = bVal != 0;
    return MCAM_ERR_SUCCESS;
}

int ST_GetBoolReg(int hDevice, const char *NodeName, int *pBval)
{
    NODE("boolean", 0);
    *pBval = reg[hDevice - 1][n];
    return MCAM_ERR_SUCCESS;
}

int ST_SetEnumReg(int hDevice, const char *NodeName, const char *val)
{
    int i = 0;
    NODE("enumeration", 1);
    while (i < ENTRIES && strcmp(entries[i], val))
        i++;
    if (i == ENTRIES)
        return fail(MCAM_ERR_INVALID_PARAMETER, "%s: %s is no entry", NodeName, val);
    reg[hDevice - 1][n] = i;
    return MCAM_ERR_SUCCESS;
}

int ST_GetEnumReg(int hDevice, const char *NodeName, char *pInfo, unsigned *pSize)
{
    NODE("enumeration", 0);
    return out(entries[reg[hDevice - 1][n]], pInfo, pSize);
}

int ST_GetEnumEntrySize(int hDevice, const char *NodeName, int *pVal)
{
    NODE("enumeration", 0);
    *pVal = ENTRIES;
    return MCAM_ERR_SUCCESS;
}

int ST_GetEnumEntryIntValue(int hDevice, const char *NodeName, int EntryIdx, int *pVal)
{
    ENTRY;
    *pVal = entryValues[EntryIdx];
    return MCAM_ERR_SUCCESS;
}

/* The size is signed here: a negative one leaves no room. */
int ST_GetEnumEntryValue(int hDevice, const char *NodeName, int EntryIdx, char *pInfo, int *pSize)
{
    unsigned size = *pSize < 0 ? 0 : *pSize;
    ENTRY;
    n = out(entries[EntryIdx], pInfo, &size);
    *pSize = size;
    return n;
}

int ST_GetStrReg(int hDevice, const char *NodeName, char *pInfo, unsigned *pSize)
{
    NODE("string", 0);
    return out(n == DEVICE_MODEL_NAME ? "Virtual Camera" : devices[hDevice - 1], pInfo, pSize);
}

int ST_SetCmdReg(int hDevice, const char *NodeName)
{
    NODE("command", 0);
    reg[hDevice - 1][ACQUISITION_STATUS] = n == ACQUISITION_START;
    return MCAM_ERR_SUCCESS;
}

int ST_GetLastError(int *pErrorCode, char *pErrorDescription, unsigned *pSize)
{
    *pErrorCode = lastCode;
    return out(lastText, pErrorDescription, pSize);
}
