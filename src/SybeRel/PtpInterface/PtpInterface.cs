/*
 * Exposes a native PTP camera library to managed code as one static facade. Camera control, object
 * transfer, caching, focus and histogram calls mostly forward to matching native exports and turn
 * their return codes into bools, enums or byte arrays. ConnectToServer calls Initialize on
 * success, which gives the native side the callback that drains queued camera events. StartSession
 * then reports whether the camera is usable, and StartEventCheckLoop is meant to follow a started
 * session. Drained events fan out to PropertyCallbacks and to the ObjectAdded, ObjectDeleted and
 * NewEvent events, and native reply buffers are copied into managed arrays.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Forms;
using SybeRel.PtpInterface.PtpConstants;

namespace SybeRel.PtpInterface
{
    /// <summary>
    /// All state here is static: the manufacturer value, the callback list, the delegates and the
    /// event subscribers. Every caller in the process therefore shares one copy of each.
    /// </summary>
    public static class PtpInterface
    {
        /// <summary>
        /// Delegate raised when a session has started
        /// </summary>
        /// <param name="type">Supported type</param>
        public delegate void SessionStartedDelegate(CameraSupportType type);

        /// <summary>
        /// Delegate for connection status
        /// </summary>
        public delegate void ConnectionStatusChangedDelegate(ConnectionStatus status);

        /// <summary>
        /// Used both as the type of the EventCheckError event and as the callback signature handed
        /// to PtpGenericInterface_StartEventCheckLoop, so native error codes pass straight through.
        /// </summary>
        public delegate void EventCheckErrorDelegate(int error);

        /// <summary>
        /// Raised from OnEosEvent with the object info of an added-object event; the same info type
        /// is also used for removals.
        /// </summary>
        public delegate void ObjectAddedDelegate(PtpObjectInfo objectInfo);

        public delegate void ObjectDeletedDelegate(PtpObjectInfo objectInfo);

        /// <summary>
        /// Receives only the event type, and only for events that carry neither a property nor
        /// object info.
        /// </summary>
        public delegate void NewEventDelegate(PtpEventType eventType);

        #region DLL Library Imports

        /// <summary>
        /// Cdecl matches the imports so the native library can call OnEosEvent through this
        /// pointer. It takes no arguments because the events themselves are fetched afterward with
        /// PopEventPtr.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void EosEventDelegate();

        /// <summary>
        /// Releases a buffer that the native library allocated; SendControlMessage calls it after
        /// copying a reply into a managed array.
        /// </summary>
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void FreeMemory(IntPtr buffer);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_GetCameraManufacturer();

        /// <summary>
        /// EntryPoint binds the native export ConnectToServer to this private name, leaving the
        /// public wrapper free to use ConnectToServer.
        /// </summary>
        [DllImport(@"PTP.dll", EntryPoint = "ConnectToServer", CallingConvention = CallingConvention.Cdecl)]
        static extern int NativeConnectToServer(string hostName);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void Comms_ResetHardwareVersion();
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte Comms_HardwareVersion();
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte Comms_PlatformVersion();

        /// <summary>
        /// Native code keeps the delegate passed here, so it must stay reachable while the loop
        /// runs; the caller therefore passes the static field eventCheckErrorDelegate.
        /// </summary>
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PtpGenericInterface_StartEventCheckLoop(EventCheckErrorDelegate eventCheckErrorDelegate);

        /// <summary>
        /// Each call yields one queued event pointer, and OnEosEvent treats IntPtr.Zero as an empty
        /// queue.
        /// </summary>
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PopEventPtr();

        /// <summary>
        /// Called with an unmanaged buffer and its capacity. The return value is used as the count
        /// of bytes to copy, and zero or less is treated as nothing received.
        /// </summary>
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int GetSybeRelSerialNumber(IntPtr serialNumber, uint maxSize);

        /// <summary>
        /// Returns a pointer to an ANSI string, which the wrapper converts with
        /// Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr PtpGenericInterface_GetCameraName();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr PtpGenericInterface_LensName();

        // Cache things

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PtpUtilityInterface_SetCacheLocation(string cachePath);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PtpUtilityInterface_SetCacheSizeInMB(int cacheSize);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PtpUtilityInterface_SetCacheCustomPrefix(string prefix);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern IntPtr PtpGenericInterface_GetObjectCachePath(uint objectHandle, string objectHandleName);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_SetStandardLiveViewFocus();

        // Startup - Initialize
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PtpGenericInterface_Initialize(IntPtr nikonCallback, IntPtr fujiCallback, IntPtr eosCallback,
            [MarshalAs(UnmanagedType.FunctionPtr)] EosEventDelegate eosEventDelegate);

        /// <summary>
        /// The byte flag is 1 for host and 0 otherwise, converted from a bool by StartSession.
        /// </summary>
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_StartSession(byte ishost);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int IsCameraConnected();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte PtpGenericInterface_BatteryPercentage(uint value);

        /// <summary>
        /// SetPropertyValue passes 1 as sendIfSame on every call.
        /// </summary>
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_SetPropertyValue(uint propertyCode, uint value, byte sendIfSame);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr PtpGenericInterface_GetProperty(uint propertyCode);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_ToggleLiveView(int on);

        /// <summary>
        /// On PTP_RC_OK the out buffer and size describe the bytes that GetObject copies.
        /// </summary>
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_GetObject(uint handle, out IntPtr buffer, out uint size);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_DeleteObject(uint handle, uint parentHandle);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_GetLiveViewImage(out IntPtr buffer, out uint size);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_InitiateImageCapture();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_InitiateShutterRelease();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_StartBulb();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_StopBulb();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_GetThumbnail(uint handle, out IntPtr buffer, out uint size,
            out byte orientation);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_StartMovieMode();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_StopMovieMode();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_StartRecordMovie();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_StopRecordMovie();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_IsBulbMode();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_IsImagePropertyRawOnly(uint imageformat);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_IsJpgFormat(ushort format);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_IsRawFormat(ushort format);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_IsMovieFormat(ushort format);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint PtpGenericInterface_GetNumStorageCards();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint PtpNikonInterface_GetFocusModePropertyCode();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern uint PtpGenericInterface_SetLiveViewPosition(double widthPercentage, double heightPercentage);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_ToggleMagnification();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte PtpGenericInterface_GetMagnificationLevel();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_Focus();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_StopFocus();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern byte PtpGenericInterface_IsFocusStackSupported();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void PtpGenericInterface_CancelFocusStack();

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_DoFocusStack(uint numShots, uint stepValue);

        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int PtpGenericInterface_DriveLens(int value);

        #region PIMA control messages

        /// <summary>
        /// count is the byte length of the pinned input. returnBuffer receives a native allocation,
        /// and the int result is the number of reply bytes.
        /// </summary>
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int SendControlMessage(byte controlType, IntPtr buffer, uint count, out IntPtr returnBuffer);

        #endregion PIMA control messages

        /// <summary>
        /// The three channel pointers each cover count bytes; GenerateRgbHistogram treats any
        /// result above zero as success.
        /// </summary>
        [DllImport(@"PTP.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int Histogram_GenerateRgb(IntPtr red, IntPtr green, IntPtr blue, int count,
            string histogramFilename);

        #endregion DLL Library Imports

        /// <summary>
        /// Backing field written only through the private setter by GetCameraManufacturer, so it
        /// keeps its default value until that method runs.
        /// </summary>
        private static CameraManufacturerValues cameraManufacturer;

        /// <summary>
        /// A static field keeps this delegate from being garbage collected while native code holds
        /// a function pointer to it.
        /// </summary>
        static EventCheckErrorDelegate eventCheckErrorDelegate = SetEventCheckError;

        /// <summary>
        /// Holds registrations in insertion order with duplicates allowed; OnEosEvent offers every
        /// property event to each entry.
        /// </summary>
        private static List<PtpPropertyCallback> PropertyCallbacks = new List<PtpPropertyCallback>();

        /// <summary>
        /// Public route to the native release function for buffers the native side allocated.
        /// </summary>
        public static void FreeNativeMemory(IntPtr buffer)
        {
            FreeMemory(buffer);
        }

        public static CameraManufacturerValues GetCameraManufacturer()
        {
            // The native code is translated by a fixed table: 13 and 15 select two named
            // manufacturer values, and any other code leaves the enum's default (zero) value.
            var code = PtpGenericInterface_GetCameraManufacturer();
            var val = default(CameraManufacturerValues);

            switch (code)
            {
                case 13:
                    val = CameraManufacturerValues.Canon;
                    break;

                case 15:
                    val = CameraManufacturerValues.Nikon;
                    break;
            }

            // Caching the result lets CameraManufacturer be read later without another native
            // call. SetCameraSupport calls this method so the value is current when SessionStarted
            // fires.
            CameraManufacturer = val;
            return val;
        }

        public static CameraManufacturerValues CameraManufacturer
        {
            get { return cameraManufacturer; }
            private set { cameraManufacturer = value; }
        }

        public static bool ConnectToServer(string hostName)
        {
            // Any positive return code counts as connected; zero or a negative value raises
            // Disconnected and returns false.
            var rc = NativeConnectToServer(hostName);

            if (rc > 0)
            {
                // Initialize runs before Connected is raised, so the native side already has the
                // event callback when subscribers react to the new status.
                Initialize();
                SetConnectionStatus(ConnectionStatus.Connected);
                return true;
            }

            SetConnectionStatus(ConnectionStatus.Disconnected);

            return false;
        }

        public static void ResetHardwareVersion()
        {
            Comms_ResetHardwareVersion();
        }

        public static byte HardwareVersion()
        {
            return Comms_HardwareVersion();
        }

        public static byte PlatformVersion()
        {
            return Comms_PlatformVersion();
        }

        public static event ConnectionStatusChangedDelegate ConnectionStatusChanged;

        /// <summary>
        /// The status is not stored anywhere, so with no subscribers it is simply dropped.
        /// </summary>
        private static void SetConnectionStatus(ConnectionStatus status)
        {
            if (ConnectionStatusChanged != null)
                ConnectionStatusChanged(status);
        }

        // Occurs when a remote session is started.
        public static event SessionStartedDelegate SessionStarted;

        private static void SetCameraSupport(CameraSupportType type)
        {
            // For Supported and Allowed the manufacturer is read before SessionStarted fires, so
            // handlers can rely on CameraManufacturer. For Unsupported and NotDetected it keeps
            // whatever value it held before.
            if (type == CameraSupportType.Supported || type == CameraSupportType.Allowed)
                GetCameraManufacturer();

            if (SessionStarted != null)
                SessionStarted(type);
        }

        public static event EventCheckErrorDelegate EventCheckError;

        /// <summary>
        /// Target of eventCheckErrorDelegate, so native error codes reach EventCheckError
        /// subscribers; with no subscribers the code is discarded.
        /// </summary>
        private static void SetEventCheckError(int error)
        {
            if (EventCheckError != null)
                EventCheckError(error);
        }

        // To be run after a new session has started.
        public static void StartEventCheckLoop()
        {
            // Passes the static field rather than a method group, so native code receives the one
            // long-lived delegate instance.
            PtpGenericInterface_StartEventCheckLoop(eventCheckErrorDelegate);
        }

        public static event ObjectAddedDelegate ObjectAdded;

        public static event ObjectDeletedDelegate ObjectDeleted;

        public static event NewEventDelegate NewEvent;

        /// <summary>
        /// Adds a property to call back when change.
        /// </summary>
        /// <param name="propertyCode">The property code value.</param>
        /// <param name="callback">The callback event to run when the property is updated/set.</param>
        public static void AddPropertyCallback(uint propertyCode, PtpPropertyCallback.PtpPropertyChangedDelegate callback)
        {
            // There is no duplicate check, so registering the same code and callback twice makes
            // it fire twice per change and needs two removals.
            PropertyCallbacks.Add(new PtpPropertyCallback(propertyCode, callback));
        }

        /// <summary>
        /// Removes a property callback.
        /// </summary>
        /// <param name="propertyCode"></param>
        /// <param name="callback"></param>
        /// <returns>True if removed, false if not found.</returns>
        public static bool RemovePropertyCallback(uint propertyCode, PtpPropertyCallback.PtpPropertyChangedDelegate callback)
        {
            // Removes only the first entry whose Equals matches both the code and the callback,
            // and leaves any later duplicates in place.
            foreach (var item in PropertyCallbacks)
            {
                if (!item.Equals(propertyCode, callback))
                    continue;

                // Returning right after Remove ends the foreach before it advances, avoiding the
                // InvalidOperationException that a modified List throws on the next step.
                PropertyCallbacks.Remove(item);
                return true;
            }

            return false;
        }

        public static void ClearPropertyCallbacks()
        {
            PropertyCallbacks.Clear();
        }

        // Called by the native library when camera events have been queued.
        private static readonly EosEventDelegate EosEventCallback = OnEosEvent;

        // Drains the native event queue and dispatches each event to the registered listeners.
        private static void OnEosEvent()
        {
            try
            {
                // Pops until the queue yields IntPtr.Zero, so one native notification can dispatch
                // any number of events, including none.
                for (var eventPointer = PopEventPtr(); eventPointer != IntPtr.Zero; eventPointer = PopEventPtr())
                {
                    // The inner try keeps one malformed event from stopping the drain; after
                    // logging, the loop moves on to the next pointer.
                    try
                    {
                        var newEvent = new PtpEvent(eventPointer);

                        // Property events are checked first, and the continue keeps them from ever
                        // reaching the object or NewEvent branches.
                        if (newEvent.Property != null)
                        {
                            System.Console.WriteLine("Property code {0} with name {1} set to value {2}",
                                newEvent.Property.PropertyCode, newEvent.Property.Name, newEvent.Property.ValueName);

                            // Every registration receives the property through NotifyIfMatching,
                            // which decides per entry whether the code matches.
                            foreach (var property in PropertyCallbacks)
                                property.NotifyIfMatching(newEvent.Property);

                            continue;
                        }

                        // Object events whose type is neither added nor removed reach the final
                        // continue, so no listener is told about them.
                        if (newEvent.ObjectInfo != null)
                        {
                            if (newEvent.EventType == PtpEventType.Event_ObjectAdded)
                            {
                                System.Console.WriteLine("Event object added with name {0}",
                                                         newEvent.ObjectInfo.FileName);

                                if (ObjectAdded != null)
                                    ObjectAdded(newEvent.ObjectInfo);

                                continue;
                            }

                            if (newEvent.EventType == PtpEventType.Event_ObjectRemoved)
                            {
                                System.Console.WriteLine("Event object removed with name {0}",
                                                         newEvent.ObjectInfo.FileName);

                                if (ObjectDeleted != null)
                                    ObjectDeleted(newEvent.ObjectInfo);
                            }

                            continue;
                        }

                        // Only events that carry neither a property nor object info get this far
                        // and reach NewEvent.
                        System.Console.WriteLine("EosEvent of type {0} received",
                                                 newEvent.EventType);

                        if (NewEvent != null)
                            NewEvent(newEvent.EventType);
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine("Exception in OnEosEvent: {0}", e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                // The outer catch covers failures in PopEventPtr itself; the drain then stops
                // until the next native notification.
                System.Console.WriteLine("Exception popping event from event queue: {0}", e.Message);
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>   Gets hardware Serial Number. </summary>
        ///
        /// <returns>   The hardware serial number, or null if none was received. </returns>
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        public static byte[] GetHardwareSerialNumber()
        {
            // null is returned both when nothing was received and when an exception occurs.
            byte[] ret = null;

            // A fixed 50-byte buffer is handed to native code together with that size. For
            // example, a return of 12 yields a 12-byte array copied from the start of the buffer.
            IntPtr serialNumber = Marshal.AllocHGlobal(50);

            try
            {
                var nReceived = GetSybeRelSerialNumber(serialNumber, 50);

                if (nReceived > 0)
                {
                    ret = new byte[nReceived];
                    Marshal.Copy(serialNumber, ret, 0, ret.Length);
                }
            }
            catch
            {
            }
            finally
            {
                // Freeing in finally releases the buffer on the success, empty and exception paths
                // alike.
                Marshal.FreeHGlobal(serialNumber);
            }

            return ret;
        }

        /// <summary>
        /// Returns the camera name.
        /// </summary>
        /// <returns></returns>
        public static string GetCameraName()
        {
            // Marshal.PtrToStringAnsi returns null if the native pointer is IntPtr.Zero.
            return Marshal.PtrToStringAnsi(PtpGenericInterface_GetCameraName());
        }

        public static string GetLensName()
        {
            return Marshal.PtrToStringAnsi(PtpGenericInterface_LensName());
        }

        /// <summary>
        /// 	<para>Sets the cache location, if this function is called with blank (null or string.empty)</para>
        ///		<para>it will clear the cache directory, thereby disabling the cache.</para>
        /// </summary>
        /// <param name="cachePath">The cache path.</param>
        public static void SetCacheLocation(string cachePath)
        {
            PtpUtilityInterface_SetCacheLocation(cachePath);
        }

        /// <summary>
        /// Sets the size of the cache in megabytes.
        /// </summary>
        /// <param name="cacheSize">The size.</param>
        public static void SetCacheSize(int cacheSize)
        {
            PtpUtilityInterface_SetCacheSizeInMB(cacheSize);
        }

        public static void SetCacheCustomPrefix(string prefix)
        {
            PtpUtilityInterface_SetCacheCustomPrefix(prefix);
        }

        public static string GetObjectCachePath(PtpObjectInfo objectInfo)
        {
            // The object is identified to the native cache by both its ObjectId and its FileName,
            // and a null objectInfo throws NullReferenceException here.
            return
                Marshal.PtrToStringAnsi(PtpGenericInterface_GetObjectCachePath(objectInfo.ObjectId, objectInfo.FileName));
        }

        public static int SetStandardLiveViewFocus()
        {
            return PtpGenericInterface_SetStandardLiveViewFocus();
        }

        public static void Initialize()
        {
            // The three IntPtr.Zero arguments leave those native callback slots empty, so only the
            // managed event callback is registered. It is held in a static readonly field so its
            // function pointer stays valid.
            PtpGenericInterface_Initialize(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, EosEventCallback);
        }

        public static CameraSupportType StartSession(bool isHost)
        {
            // The native return code is mapped to a support type: PTP_RC_OK means Supported, 65296
            // Allowed and 65295 Unsupported. Any other value means NotDetected. SessionStarted is
            // raised before this method returns.
            var rc = PtpGenericInterface_StartSession(Convert.ToByte(isHost));

            CameraSupportType type;

            switch (rc)
            {
                case 65296:
                    type = CameraSupportType.Allowed;
                    break;
                case 65295:
                    type = CameraSupportType.Unsupported;
                    break;
                case (int) PtpResponseCode.PTP_RC_OK:
                    type = CameraSupportType.Supported;
                    break;
                default:
                    type = CameraSupportType.NotDetected;
                    break;
            }

            SetCameraSupport(type);

            return type;
        }

        public static int CameraConnectionStatus()
        {
            return IsCameraConnected();
        }

        public static byte BatteryPercentage(uint value)
        {
            return PtpGenericInterface_BatteryPercentage(value);
        }

        public static int SetPropertyValue(uint propertyCode, uint value)
        {
            // The third argument is fixed at 1, so callers cannot change the sendIfSame flag
            // through this wrapper.
            return PtpGenericInterface_SetPropertyValue(propertyCode, value, 1);
        }

        public static PtpProperty GetProperty(uint propertyCode)
        {
            // Wraps the native pointer in a PtpProperty without checking it for IntPtr.Zero.
            return new PtpProperty(PtpGenericInterface_GetProperty(propertyCode));
        }

        public static int ToggleLiveView(bool on)
        {
            // true becomes 1 and false becomes 0 for the native int flag.
            return PtpGenericInterface_ToggleLiveView(Convert.ToInt32(on));
        }

        public static byte[] GetObject(uint handle)
        {
            uint length;
            IntPtr buffer;

            // For any code other than PTP_RC_OK the out values are ignored and null is returned.
            var rc = PtpGenericInterface_GetObject(handle, out buffer, out length);

            if (rc != (int) PtpResponseCode.PTP_RC_OK)
                return null;

            var bytes = new byte[length];

            // Convert.ToInt32 throws OverflowException if length exceeds int.MaxValue, and a
            // length of zero yields an empty array.
            Marshal.Copy(buffer, bytes, 0, Convert.ToInt32(length));

            return bytes;
        }

        public static int DeleteObject(uint handle)
        {
            // Passes 0 as the parent handle on every delete.
            return PtpGenericInterface_DeleteObject(handle, 0);
        }

        public static byte[] GetLiveViewImage()
        {
            uint length;
            IntPtr buffer;

            // Uses the same pattern as GetObject: a frame is returned only when the response is
            // PTP_RC_OK.
            var rc = PtpGenericInterface_GetLiveViewImage(out buffer, out length);

            if (rc != (int) PtpResponseCode.PTP_RC_OK)
                return null;

            var bytes = new byte[length];

            Marshal.Copy(buffer, bytes, 0, Convert.ToInt32(length));

            return bytes;
        }

        public static int InitiateImageCapture()
        {
            return PtpGenericInterface_InitiateImageCapture();
        }

        public static int InitiateImageRelease()
        {
            return PtpGenericInterface_InitiateShutterRelease();
        }

        public static int StartBulb()
        {
            return PtpGenericInterface_StartBulb();
        }

        public static int StopBulb()
        {
            return PtpGenericInterface_StopBulb();
        }

        public static byte[] GetThumbnail(uint handle, out byte orientation)
        {
            uint length;
            IntPtr buffer;

            var rc = PtpGenericInterface_GetThumbnail(handle, out buffer, out length, out orientation);

            // Any response other than PTP_RC_OK returns null, as in GetObject. The orientation is
            // assigned by the native call either way.
            if (rc != (int) PtpResponseCode.PTP_RC_OK)
                return null;

            var bytes = new byte[length];

            Marshal.Copy(buffer, bytes, 0, Convert.ToInt32(length));

            return bytes;
        }

        public static int StartMovieMode()
        {
            return PtpGenericInterface_StartMovieMode();
        }

        public static int StopMovieMode()
        {
            return PtpGenericInterface_StopMovieMode();
        }

        public static int StartMovieRecording()
        {
            return PtpGenericInterface_StartRecordMovie();
        }

        public static int StopMovieRecording()
        {
            return PtpGenericInterface_StopRecordMovie();
        }

        public static bool IsBulbMode()
        {
            // Convert.ToBoolean maps any nonzero native result, such as 1 or -1, to true and 0 to
            // false; the other format checks below follow the same rule.
            return Convert.ToBoolean(PtpGenericInterface_IsBulbMode());
        }

        public static bool IsImagePropertyRawOnly(uint imageformat)
        {
            return Convert.ToBoolean(PtpGenericInterface_IsImagePropertyRawOnly(imageformat));
        }

        public static bool IsJpgFormat(ushort format)
        {
            return Convert.ToBoolean(PtpGenericInterface_IsJpgFormat(format));
        }

        public static bool IsRawFormat(ushort format)
        {
            return Convert.ToBoolean(PtpGenericInterface_IsRawFormat(format));
        }

        public static bool IsMovieFormat(ushort format)
        {
            return Convert.ToBoolean(PtpGenericInterface_IsMovieFormat(format));
        }

        public static uint GetNumStorageCards()
        {
            return PtpGenericInterface_GetNumStorageCards();
        }

        public static uint GetNikonFocusModePropertyCode()
        {
            return PtpNikonInterface_GetFocusModePropertyCode();
        }

        public static uint SetLiveViewPosition(double widthPercentage, double heightPercentage)
        {
            // Both percentages are passed through without range checks, and the native uint result
            // is returned unchanged.
            return PtpGenericInterface_SetLiveViewPosition(widthPercentage, heightPercentage);
        }

        public static int ToggleMagnification()
        {
            return PtpGenericInterface_ToggleMagnification();
        }

        public static MagnificationLevel GetMagnificationLevel()
        {
            // Any value other than 5, including 0, maps to MagnificationFit.
            var val = PtpGenericInterface_GetMagnificationLevel();

            // 5 magnification is 100%

            return val == 5 ? MagnificationLevel.Magnification_100 : MagnificationLevel.MagnificationFit;
        }

        public static int Focus()
        {
            return PtpGenericInterface_Focus();
        }

        public static int StopFocus()
        {
            return PtpGenericInterface_StopFocus();
        }

        public static bool IsFocusStackSupported()
        {
            // Any nonzero byte counts as supported.
            return PtpGenericInterface_IsFocusStackSupported() != 0;
        }

        public static void CancelFocusStack()
        {
            PtpGenericInterface_CancelFocusStack();
        }

        public static int DoFocusStack(uint numShots, uint stepValue)
        {
            // numShots and stepValue go straight to native code with no range checks here.
            return PtpGenericInterface_DoFocusStack(numShots, stepValue);
        }

        public static int DriveLens(int value)
        {
            return PtpGenericInterface_DriveLens(value);
        }

        #region Control messages

        /// <summary>
        /// Sends a control messages directly to the server.
        /// </summary>
        /// <param name="controlType">Type of the message being sent.</param>
        /// <param name="buffer">Buffer to send data.</param>
        /// <param name="returnBuffer">The return buffer.</param>
        /// <returns></returns>
        public static bool SendControlMessage(byte controlType, byte[] buffer, out byte[] returnBuffer)
        {
            // Pinning stops the garbage collector from moving the array while native code reads it
            // through bufferPtr. A null buffer throws at buffer.Length below.
            var pinnedHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);

            var bufferPtr = pinnedHandle.AddrOfPinnedObject();
            IntPtr returnPtr;

            var bytesReturned = SendControlMessage(controlType, bufferPtr, (uint) buffer.Length, out returnPtr);

            // The handle is freed right after the call, so bufferPtr is valid only for the
            // duration of that call.
            pinnedHandle.Free();

            // A reply count of zero yields false and a null returnBuffer.
            if (bytesReturned == 0)
            {
                returnBuffer = null;
                return false;
            }

            returnBuffer = new byte[bytesReturned];

            // Copies exactly bytesReturned bytes; for example, 8 returned bytes give an 8-element
            // array.
            Marshal.Copy(returnPtr, returnBuffer, 0, bytesReturned);

            // After the copy the managed array holds the data, so the native allocation is
            // released here.
            FreeNativeMemory(returnPtr);

            return true;
        }

        #endregion Control messages

        /// <summary>
        /// Generates an RGB histogram image from the given channel values.
        /// </summary>
        /// <param name="redValues"></param>
        /// <param name="greenValues"></param>
        /// <param name="blueValues"></param>
        /// <param name="savePath"></param>
        /// <returns></returns>
        public static bool GenerateRgbHistogram(byte[] redValues, byte[] greenValues, byte[] blueValues,
            string savePath)
        {
            // A null channel array throws NullReferenceException here, before the try block.
            int redLength = redValues.Length, greenLength = greenValues.Length, blueLength = blueValues.Length;

            // Channels of different lengths, such as 256, 256 and 255, return false without
            // allocating anything.
            if (redLength != greenLength || greenLength != blueLength || redLength != blueLength)
                return false;

            // Starting each pointer at IntPtr.Zero lets finally free only the buffers that were
            // actually allocated if an allocation or copy throws partway through.
            IntPtr redPtr = IntPtr.Zero;
            IntPtr greenPtr = IntPtr.Zero;
            IntPtr bluePtr = IntPtr.Zero;

            try
            {
                redPtr = Marshal.AllocHGlobal(redValues.Length);
                Marshal.Copy(redValues, 0, redPtr, redValues.Length);

                greenPtr = Marshal.AllocHGlobal(greenValues.Length);
                Marshal.Copy(greenValues, 0, greenPtr, greenValues.Length);

                bluePtr = Marshal.AllocHGlobal(blueValues.Length);
                Marshal.Copy(blueValues, 0, bluePtr, blueValues.Length);

                // A native result above zero means success; zero or a negative value returns
                // false.
                if (Histogram_GenerateRgb(redPtr, greenPtr, bluePtr, redValues.Length, savePath) > 0)
                    return true;

                return false;
            }
            catch (Exception)
            {
                // Any exception from allocation, copying or the native call is reported as false,
                // and finally still frees the buffers.
                return false;
            }
            finally
            {
                if (redPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(redPtr);

                if (greenPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(greenPtr);

                if (bluePtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(bluePtr);
            }
        }

        public static string StringForPropertyValue(PtpProperty property, uint value)
        {
            // Delegates the value-to-name lookup to the property, so a null property throws
            // NullReferenceException.
            return property.NameOfValue(value);
        }
    }
}
