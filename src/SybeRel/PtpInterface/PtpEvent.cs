/*
 * Turns a pointer to a native event record into a managed event. The record is copied with
 * Marshal.PtrToStructure and its type code is cast to PtpEventType. Any non-zero pointer inside it
 * is wrapped in a PtpProperty or PtpObjectInfo, which each read their own record.
 */
using System;
using System.Runtime.InteropServices;
using SybeRel.PtpInterface.PtpConstants;

namespace SybeRel.PtpInterface
{
    /// <summary>
    /// An event popped from the native event queue. Property and ObjectInfo are null where the
    /// event carries none.
    /// </summary>
    public class PtpEvent
    {
        /// <summary>
        /// Sequential layout keeps the native field order, so these fields must match that record
        /// in order and type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeEvent
        {
            public ushort EventType;
            public IntPtr Property;
            public IntPtr ObjectInfo;
        }

        public PtpEventType EventType { get; private set; }

        public PtpProperty Property { get; private set; }

        public PtpObjectInfo ObjectInfo { get; private set; }

        public PtpEvent(IntPtr pointer)
        {
            var native = (NativeEvent) Marshal.PtrToStructure(pointer, typeof(NativeEvent));
            EventType = (PtpEventType) native.EventType;

            // A zero pointer means the event carries no property, and Property stays null.
            if (native.Property != IntPtr.Zero)
                Property = new PtpProperty(native.Property);

            if (native.ObjectInfo != IntPtr.Zero)
                ObjectInfo = new PtpObjectInfo(native.ObjectInfo);
        }
    }
}
