/*
 * Stand-in for PTP.dll, the camera-control device's native library, which can't be had here.
 * It is a plain simulated camera held in memory: calls change its state and later calls read it
 * back, answering with PTP response codes. It sends nothing anywhere: ConnectToServer accepts only
 * this machine. Events are announced through the callback given to
 * PtpGenericInterface_Initialize, on the calling thread, and PopEventPtr hands them out in order.
 * Built with gcc into libPTP.so, which Mono loads for DllImport("PTP.dll").
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "ptp.h"

#define QUEUE_SIZE 64
#define MAX_OBJECTS 256
#define CANON_MANUFACTURER 13
#define BULB 0xFFFFFFFFu
#define RAW_ONLY 2

typedef void (*EventCallback)(void);
typedef void (*EventCheckErrorCallback)(int error);

typedef struct {
    PtpNativeEvent event;
    PtpNativeObjectInfo object;
} QueuedEvent;

typedef struct {
    PtpNativeObjectInfo info;
    unsigned char *data, *thumbnail;
    uint32_t size, thumbnailSize;
} StoredObject;

static PtpNativeProperty properties[] = {
    { 0x5004, 1, "ImageFormat", 3, { { 1, "JPEG" }, { RAW_ONLY, "RAW" }, { 3, "RAW+JPEG" } } },
    { 0x5007, 560, "FNumber", 4, { { 280, "f/2.8" }, { 400, "f/4" }, { 560, "f/5.6" }, { 800, "f/8" } } },
    { 0x500A, 2, "FocusMode", 3, { { 1, "Manual" }, { 2, "Automatic" }, { 3, "Automatic Macro" } } },
    { 0x500D, 40, "ExposureTime", 5,
      { { 10, "1/1000" }, { 40, "1/250" }, { 166, "1/60" }, { 10000, "1\"" }, { BULB, "Bulb" } } },
    { 0x500F, 100, "ExposureIndex", 5,
      { { 100, "ISO 100" }, { 200, "ISO 200" }, { 400, "ISO 400" }, { 800, "ISO 800" }, { 1600, "ISO 1600" } } },
};
#define IMAGE_FORMAT (&properties[0])
#define F_NUMBER (&properties[1])
#define FOCUS_MODE (&properties[2])
#define EXPOSURE_TIME (&properties[3])
#define ISO (&properties[4])

static int connected, sessionOpen, liveView, movieMode, recording, bulbOpen, focusing;
static unsigned char hardwareVersion, magnification = 1;
static int lensPosition, frameCount;
static uint32_t stackRemaining, nextHandle = 1, storageCards = 1;
static double liveViewX = 50, liveViewY = 50;
static char cacheLocation[512], cachePrefix[64], cachePath[1024];
static int cacheSizeInMB = 100;
static unsigned char liveViewFrame[256];

static EventCallback eventCallback;
static QueuedEvent queue[QUEUE_SIZE];
static unsigned queueHead, queueTail;
static StoredObject objects[MAX_OBJECTS];

static void queue_event(uint16_t type, PtpNativeProperty *property, const PtpNativeObjectInfo *object)
{
    if (queueTail - queueHead == QUEUE_SIZE)
        queueHead++; /* the oldest unread event is dropped */
    QueuedEvent *slot = &queue[queueTail++ % QUEUE_SIZE];
    slot->event.eventType = type;
    slot->event.property = property;
    slot->event.objectInfo = NULL;
    if (object) {
        slot->object = *object;
        slot->event.objectInfo = &slot->object;
    }
}

static void announce(void)
{
    if (eventCallback)
        eventCallback();
}

static const char *value_name(const PtpNativeProperty *property, uint32_t value)
{
    for (uint32_t i = 0; i < property->numValues; i++)
        if (property->values[i].value == value)
            return property->values[i].name;
    return NULL;
}

static PtpNativeProperty *find_property(uint32_t code)
{
    for (size_t i = 0; i < sizeof properties / sizeof properties[0]; i++)
        if (properties[i].propertyCode == code)
            return &properties[i];
    return NULL;
}

static StoredObject *find_object(uint32_t handle)
{
    for (int i = 0; i < MAX_OBJECTS; i++)
        if (objects[i].data && objects[i].info.objectId == handle)
            return &objects[i];
    return NULL;
}

static int set_property(PtpNativeProperty *property, uint32_t value, int sendIfSame)
{
    if (!property)
        return PTP_RC_DEVICE_PROP_NOT_SUPPORTED;
    if (!value_name(property, value))
        return PTP_RC_INVALID_DEVICE_PROP_VALUE;
    if (property->value == value && !sendIfSame)
        return PTP_RC_OK;
    property->value = value;
    queue_event(PTP_EC_DEVICE_PROP_CHANGED, property, NULL);
    announce();
    return PTP_RC_OK;
}

/* A JPEG stream holding only a comment segment (SOI, COM, EOI): the text that the simulated
   picture was taken with. */
static unsigned char *make_jpeg(const char *comment, unsigned char *out, uint32_t *size)
{
    size_t length = strlen(comment);
    *size = (uint32_t)length + 8;
    if (!out)
        out = malloc(*size);
    unsigned char header[] = { 0xFF, 0xD8, 0xFF, 0xFE, (unsigned char)((length + 2) >> 8), (unsigned char)(length + 2) };
    memcpy(out, header, sizeof header);
    memcpy(out + 6, comment, length);
    out[length + 6] = 0xFF;
    out[length + 7] = 0xD9;
    return out;
}

static int add_object(uint16_t format, const char *prefix, const char *extension)
{
    StoredObject *object = NULL;
    for (int i = 0; !object && i < MAX_OBJECTS; i++)
        if (!objects[i].data)
            object = &objects[i];
    if (!object)
        return PTP_RC_STORE_FULL;

    char text[256];
    object->info.objectId = nextHandle;
    object->info.format = format;
    snprintf(object->info.fileName, PTP_FILE_NAME_SIZE, "%s_%04u.%s", prefix, (unsigned)nextHandle++, extension);
    snprintf(text, sizeof text, "%s %s %s %s focus %d", object->info.fileName,
             value_name(ISO, ISO->value), value_name(F_NUMBER, F_NUMBER->value),
             value_name(EXPOSURE_TIME, EXPOSURE_TIME->value), lensPosition);
    if (format == PTP_OFC_EXIF_JPEG) {
        object->data = make_jpeg(text, NULL, &object->size);
    } else {
        object->size = (uint32_t)strlen(text);
        object->data = (unsigned char *)strdup(text);
    }
    snprintf(text, sizeof text, "thumbnail of %s", object->info.fileName);
    object->thumbnail = make_jpeg(text, NULL, &object->thumbnailSize);

    queue_event(PTP_EC_OBJECT_ADDED, NULL, &object->info);
    return PTP_RC_OK;
}

static int capture(void)
{
    if (!sessionOpen)
        return PTP_RC_SESSION_NOT_OPEN;
    int rc = IMAGE_FORMAT->value == RAW_ONLY ? add_object(PTP_OFC_RAW, "IMG", "RAW")
                                             : add_object(PTP_OFC_EXIF_JPEG, "IMG", "JPG");
    if (rc == PTP_RC_OK)
        queue_event(PTP_EC_CAPTURE_COMPLETE, NULL, NULL);
    announce();
    return rc;
}

void FreeMemory(void *buffer)
{
    free(buffer);
}

int ConnectToServer(const char *hostName)
{
    connected = hostName && (!strcmp(hostName, "127.0.0.1") || !strcasecmp(hostName, "localhost"));
    if (!connected)
        sessionOpen = 0;
    return connected;
}

void Comms_ResetHardwareVersion(void)
{
    hardwareVersion = 0;
}

unsigned char Comms_HardwareVersion(void)
{
    /* Read again from the device after a reset. */
    if (!hardwareVersion && connected)
        hardwareVersion = 3;
    return hardwareVersion;
}

unsigned char Comms_PlatformVersion(void)
{
    return connected ? 2 : 0;
}

void PtpGenericInterface_Initialize(void *nikonCallback, void *fujiCallback, void *eosCallback, EventCallback callback)
{
    eventCallback = callback;
}

int PtpGenericInterface_StartSession(unsigned char isHost)
{
    sessionOpen = connected;
    return connected ? PTP_RC_OK : PTP_RC_GENERAL_ERROR;
}

void PtpGenericInterface_StartEventCheckLoop(EventCheckErrorCallback callback)
{
    /* With a session open, events are announced as they are queued. */
    if (!sessionOpen)
        callback(PTP_RC_SESSION_NOT_OPEN);
}

void *PopEventPtr(void)
{
    if (queueHead == queueTail)
        return NULL;
    return &queue[queueHead++ % QUEUE_SIZE].event;
}

int IsCameraConnected(void)
{
    return connected;
}

int PtpGenericInterface_GetCameraManufacturer(void)
{
    return sessionOpen ? CANON_MANUFACTURER : 0;
}

const char *PtpGenericInterface_GetCameraName(void)
{
    return sessionOpen ? "Simulated Camera" : NULL;
}

const char *PtpGenericInterface_LensName(void)
{
    return sessionOpen ? "Simulated 50mm f/2.8" : NULL;
}

int GetSybeRelSerialNumber(unsigned char *serialNumber, unsigned int maxSize)
{
    const char *serial = "SIM-0001";
    unsigned int length = connected ? (unsigned int)strlen(serial) : 0;
    if (length > maxSize)
        length = maxSize;
    memcpy(serialNumber, serial, length);
    return (int)length;
}

/* The battery level is reported in quarters, 0 to 4. */
unsigned char PtpGenericInterface_BatteryPercentage(unsigned int value)
{
    return value >= 4 ? 100 : (unsigned char)(value * 25);
}

unsigned int PtpGenericInterface_GetNumStorageCards(void)
{
    return sessionOpen ? storageCards : 0;
}

int PtpGenericInterface_SetPropertyValue(unsigned int propertyCode, unsigned int value, unsigned char sendIfSame)
{
    return set_property(find_property(propertyCode), value, sendIfSame);
}

void *PtpGenericInterface_GetProperty(unsigned int propertyCode)
{
    return find_property(propertyCode);
}

unsigned int PtpNikonInterface_GetFocusModePropertyCode(void)
{
    return FOCUS_MODE->propertyCode;
}

int PtpGenericInterface_InitiateImageCapture(void)
{
    return capture();
}

int PtpGenericInterface_InitiateShutterRelease(void)
{
    return capture();
}

int PtpGenericInterface_GetObject(unsigned int handle, void **buffer, unsigned int *size)
{
    StoredObject *object = find_object(handle);
    *buffer = object ? object->data : NULL;
    *size = object ? object->size : 0;
    return object ? PTP_RC_OK : PTP_RC_INVALID_OBJECT_HANDLE;
}

int PtpGenericInterface_GetThumbnail(unsigned int handle, void **buffer, unsigned int *size, unsigned char *orientation)
{
    StoredObject *object = find_object(handle);
    *buffer = object ? object->thumbnail : NULL;
    *size = object ? object->thumbnailSize : 0;
    *orientation = object ? 1 : 0;
    return object ? PTP_RC_OK : PTP_RC_INVALID_OBJECT_HANDLE;
}

int PtpGenericInterface_DeleteObject(unsigned int handle, unsigned int parentHandle)
{
    StoredObject *object = find_object(handle);
    if (!object)
        return PTP_RC_INVALID_OBJECT_HANDLE;
    queue_event(PTP_EC_OBJECT_REMOVED, NULL, &object->info);
    free(object->data);
    free(object->thumbnail);
    memset(object, 0, sizeof *object);
    announce();
    return PTP_RC_OK;
}

int PtpGenericInterface_IsImagePropertyRawOnly(unsigned int imageFormat)
{
    return imageFormat == RAW_ONLY;
}

int PtpGenericInterface_IsJpgFormat(unsigned short format)
{
    return format == PTP_OFC_EXIF_JPEG || format == PTP_OFC_JFIF;
}

int PtpGenericInterface_IsRawFormat(unsigned short format)
{
    return format == PTP_OFC_RAW;
}

int PtpGenericInterface_IsMovieFormat(unsigned short format)
{
    return format == PTP_OFC_AVI || format == PTP_OFC_MPEG || format == PTP_OFC_MP4;
}

int PtpGenericInterface_ToggleLiveView(int on)
{
    liveView = on != 0;
    if (!liveView)
        magnification = 1;
    return PTP_RC_OK;
}

int PtpGenericInterface_GetLiveViewImage(void **buffer, unsigned int *size)
{
    char text[128];
    if (!liveView)
        return PTP_RC_ACCESS_DENIED;
    snprintf(text, sizeof text, "live view frame %d at %.0f%% %.0f%% magnification %d focus %d",
             ++frameCount, liveViewX, liveViewY, magnification, lensPosition);
    *buffer = make_jpeg(text, liveViewFrame, size);
    return PTP_RC_OK;
}

unsigned int PtpGenericInterface_SetLiveViewPosition(double widthPercentage, double heightPercentage)
{
    if (!liveView)
        return PTP_RC_ACCESS_DENIED;
    if (widthPercentage < 0 || widthPercentage > 100 || heightPercentage < 0 || heightPercentage > 100)
        return PTP_RC_INVALID_PARAMETER;
    liveViewX = widthPercentage;
    liveViewY = heightPercentage;
    return PTP_RC_OK;
}

int PtpGenericInterface_ToggleMagnification(void)
{
    if (!liveView)
        return PTP_RC_ACCESS_DENIED;
    magnification = magnification == 5 ? 1 : 5;
    return PTP_RC_OK;
}

unsigned char PtpGenericInterface_GetMagnificationLevel(void)
{
    return magnification;
}

int PtpGenericInterface_SetStandardLiveViewFocus(void)
{
    return liveView ? set_property(FOCUS_MODE, 2, 0) : PTP_RC_ACCESS_DENIED;
}

int PtpGenericInterface_StartMovieMode(void)
{
    movieMode = 1;
    return PTP_RC_OK;
}

int PtpGenericInterface_StartRecordMovie(void)
{
    if (!movieMode)
        return PTP_RC_ACCESS_DENIED;
    if (recording)
        return PTP_RC_DEVICE_BUSY;
    recording = 1;
    return PTP_RC_OK;
}

int PtpGenericInterface_StopRecordMovie(void)
{
    if (!recording)
        return PTP_RC_ACCESS_DENIED;
    recording = 0;
    int rc = add_object(PTP_OFC_MP4, "MVI", "MP4");
    announce();
    return rc;
}

int PtpGenericInterface_StopMovieMode(void)
{
    int rc = recording ? PtpGenericInterface_StopRecordMovie() : PTP_RC_OK;
    movieMode = 0;
    return rc;
}

int PtpGenericInterface_IsBulbMode(void)
{
    return EXPOSURE_TIME->value == BULB;
}

int PtpGenericInterface_StartBulb(void)
{
    if (!PtpGenericInterface_IsBulbMode())
        return PTP_RC_ACCESS_DENIED;
    if (bulbOpen)
        return PTP_RC_DEVICE_BUSY;
    bulbOpen = 1;
    return PTP_RC_OK;
}

int PtpGenericInterface_StopBulb(void)
{
    if (!bulbOpen)
        return PTP_RC_ACCESS_DENIED;
    bulbOpen = 0;
    return capture();
}

int PtpGenericInterface_Focus(void)
{
    if (focusing)
        return PTP_RC_DEVICE_BUSY;
    focusing = 1;
    return PTP_RC_OK;
}

int PtpGenericInterface_StopFocus(void)
{
    focusing = 0;
    return PTP_RC_OK;
}

int PtpGenericInterface_DriveLens(int value)
{
    if (!liveView)
        return PTP_RC_ACCESS_DENIED;
    lensPosition += value;
    return PTP_RC_OK;
}

unsigned char PtpGenericInterface_IsFocusStackSupported(void)
{
    return (unsigned char)liveView;
}

/* Each shot drives the lens by stepValue and captures; an ObjectAdded handler may cancel the
   rest. */
int PtpGenericInterface_DoFocusStack(unsigned int numShots, unsigned int stepValue)
{
    if (!liveView)
        return PTP_RC_ACCESS_DENIED;
    if (numShots == 0)
        return PTP_RC_INVALID_PARAMETER;
    for (stackRemaining = numShots; stackRemaining > 0;) {
        stackRemaining--;
        lensPosition += (int)stepValue;
        int rc = capture();
        if (rc != PTP_RC_OK)
            return rc;
    }
    return PTP_RC_OK;
}

void PtpGenericInterface_CancelFocusStack(void)
{
    stackRemaining = 0;
}

void PtpUtilityInterface_SetCacheLocation(const char *path)
{
    snprintf(cacheLocation, sizeof cacheLocation, "%s", path ? path : "");
}

void PtpUtilityInterface_SetCacheSizeInMB(int size)
{
    cacheSizeInMB = size;
}

void PtpUtilityInterface_SetCacheCustomPrefix(const char *prefix)
{
    snprintf(cachePrefix, sizeof cachePrefix, "%s", prefix ? prefix : "");
}

/* A blank location or a cache of no size disables the cache. */
const char *PtpGenericInterface_GetObjectCachePath(unsigned int objectHandle, const char *objectHandleName)
{
    if (!cacheLocation[0] || cacheSizeInMB <= 0)
        return NULL;
    snprintf(cachePath, sizeof cachePath, "%s/%s%u_%s", cacheLocation, cachePrefix, objectHandle,
             objectHandleName ? objectHandleName : "");
    return cachePath;
}

/* The reply is the control type with the response bit set, followed by the request. */
int SendControlMessage(unsigned char controlType, const unsigned char *buffer, unsigned int count, unsigned char **returnBuffer)
{
    unsigned char *reply = malloc(count + 1);
    reply[0] = controlType | 0x80;
    memcpy(reply + 1, buffer, count);
    *returnBuffer = reply;
    return (int)count + 1;
}

/* Writes a binary PPM image, one column a bin and 100 rows high, with each channel's bar in its
   own colour. */
int Histogram_GenerateRgb(const unsigned char *red, const unsigned char *green, const unsigned char *blue, int count,
                          const char *histogramFilename)
{
    const int height = 100;
    FILE *file = count > 0 && histogramFilename ? fopen(histogramFilename, "wb") : NULL;
    if (!file)
        return 0;
    fprintf(file, "P6\n%d %d\n255\n", count, height);
    for (int y = height - 1; y >= 0; y--)
        for (int x = 0; x < count; x++) {
            unsigned char pixel[3] = { red[x] * height / 256 > y ? 255 : 0, green[x] * height / 256 > y ? 255 : 0,
                                       blue[x] * height / 256 > y ? 255 : 0 };
            fwrite(pixel, 1, 3, file);
        }
    return fclose(file) == 0;
}
