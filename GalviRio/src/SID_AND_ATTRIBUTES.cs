/*
 * Managed layout of the Win32 SID_AND_ATTRIBUTES pair: a SID pointer and its attribute flags.
 */
using System;

namespace GalviRio {
    internal struct SID_AND_ATTRIBUTES {
        public IntPtr Sid;
        public Int32 Attributes;
    }
}
