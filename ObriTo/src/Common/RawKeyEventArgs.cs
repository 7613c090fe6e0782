using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows;
namespace ObriTo.Common
{
    /// <summary>
    /// Carries one key press: the Win32 code, its WPF Key, the system-key flag and the text it
    /// produced.
    /// </summary>
    public class RawKeyEventArgs : EventArgs
    {
        // A Win32 Virtual Key code
        public int VKCode;
        // A WPF Key from VKCode
        public Key Key;
        // Is this a System key? Typically used with ALT key to form combos, e.g. ALT+F4
        public bool IsSysKey;
        public String Character;
        public override string ToString()
        {
            return Character;
        }
        public RawKeyEventArgs(int VKCode, bool isSysKey, string Character)
        {
            this.VKCode = VKCode;
            this.IsSysKey = isSysKey;
            this.Character = Character;
            // Codes that have no WPF equivalent map to Key.None.
            this.Key = KeyInterop.KeyFromVirtualKey(VKCode);
        }
    }
}
