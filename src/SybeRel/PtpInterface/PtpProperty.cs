using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SybeRel.PtpInterface
{
    /// <summary>
    /// A camera property as the native library holds it: its code, name, current value and the
    /// names of its allowed values.
    /// </summary>
    public class PtpProperty
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NativeValueName
        {
            public uint Value;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct NativeProperty
        {
            public uint PropertyCode;
            public uint Value;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name;
            public uint NumValues;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public NativeValueName[] Values;
        }

        private readonly Dictionary<uint, string> valueNames = new Dictionary<uint, string>();

        public uint PropertyCode { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The name of the current value.
        /// </summary>
        public string ValueName { get; private set; }

        public PtpProperty(IntPtr pointer)
        {
            var native = (NativeProperty) Marshal.PtrToStructure(pointer, typeof(NativeProperty));
            PropertyCode = native.PropertyCode;
            Name = native.Name;

            for (var i = 0; i < native.NumValues; i++)
                valueNames[native.Values[i].Value] = native.Values[i].Name;

            ValueName = NameOfValue(native.Value);
        }

        /// <summary>
        /// The name of an allowed value, or string.Empty for a value that the property doesn't name.
        /// </summary>
        internal string NameOfValue(uint value)
        {
            string name;
            return valueNames.TryGetValue(value, out name) ? name : string.Empty;
        }
    }
}
