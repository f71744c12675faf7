/*
 * Copies a native object record into a managed object with Marshal.PtrToStructure, keeping only
 * the id and the file name.
 */
using System;
using System.Runtime.InteropServices;

namespace SybeRel.PtpInterface
{
    /// <summary>
    /// An object (picture or movie) on the camera, read from the native object info.
    /// </summary>
    public class PtpObjectInfo
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NativeObjectInfo
        {
            public uint ObjectId;
            public ushort Format;
            /// <summary>
            /// ByValTStr reads the name from an inline 64-byte ANSI buffer, so it holds at most 63
            /// characters before the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string FileName;
        }

        public uint ObjectId { get; private set; }

        public string FileName { get; private set; }

        public PtpObjectInfo(IntPtr pointer)
        {
            var native = (NativeObjectInfo) Marshal.PtrToStructure(pointer, typeof(NativeObjectInfo));
            ObjectId = native.ObjectId;
            FileName = native.FileName;
        }
    }
}
