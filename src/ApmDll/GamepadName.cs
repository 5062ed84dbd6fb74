/*
 * The gamepad name as the platform library lays it out: 260 UTF-16 characters, zero padded.
 */
using System.Runtime.InteropServices;

namespace ApmDll
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct GamepadName
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Name;
    }
}
