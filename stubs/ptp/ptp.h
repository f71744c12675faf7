/*
 * Stand-in for the camera-control device's native library PTP.dll: the structures that it hands
 * to the managed wrapper (src/SybeRel/PtpInterface), laid out once. PtpEvent.cs, PtpProperty.cs
 * and PtpObjectInfo.cs read the same layouts with Marshal.
 */
#ifndef PTP_STAND_IN_H
#define PTP_STAND_IN_H

#include <stdint.h>

/* PTP response codes */
#define PTP_RC_OK                      0x2001
#define PTP_RC_GENERAL_ERROR           0x2002
#define PTP_RC_SESSION_NOT_OPEN        0x2003
#define PTP_RC_INVALID_OBJECT_HANDLE   0x2009
#define PTP_RC_DEVICE_PROP_NOT_SUPPORTED 0x200A
#define PTP_RC_STORE_FULL              0x200C
#define PTP_RC_ACCESS_DENIED           0x200F
#define PTP_RC_DEVICE_BUSY             0x2019
#define PTP_RC_INVALID_DEVICE_PROP_VALUE 0x201C
#define PTP_RC_INVALID_PARAMETER       0x201D

/* PTP event codes */
#define PTP_EC_OBJECT_ADDED            0x4002
#define PTP_EC_OBJECT_REMOVED          0x4003
#define PTP_EC_DEVICE_PROP_CHANGED     0x4006
#define PTP_EC_CAPTURE_COMPLETE        0x400D

/* PTP object format codes */
#define PTP_OFC_AVI                    0x300A
#define PTP_OFC_MPEG                   0x300B
#define PTP_OFC_EXIF_JPEG              0x3801
#define PTP_OFC_JFIF                   0x3808
#define PTP_OFC_RAW                    0xB103
#define PTP_OFC_MP4                    0xB982

#define PTP_MAX_VALUES 8
#define PTP_NAME_SIZE 32
#define PTP_FILE_NAME_SIZE 64

/* One allowed value of a property and its name. */
typedef struct {
    uint32_t value;
    char name[PTP_NAME_SIZE];
} PtpValueName;

typedef struct {
    uint32_t propertyCode;
    uint32_t value;
    char name[PTP_NAME_SIZE];
    uint32_t numValues;
    PtpValueName values[PTP_MAX_VALUES];
} PtpNativeProperty;

typedef struct {
    uint32_t objectId;
    uint16_t format;
    char fileName[PTP_FILE_NAME_SIZE];
} PtpNativeObjectInfo;

/* property and objectInfo are null where the event carries none. */
typedef struct {
    uint16_t eventType;
    PtpNativeProperty *property;
    PtpNativeObjectInfo *objectInfo;
} PtpNativeEvent;

#endif
