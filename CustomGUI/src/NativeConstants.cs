/*
 * Holds the Win32 WM_MOUSEACTIVATE message number and the MA_ results a window may return to it;
 * the private constructor prevents instances.
 */
using System;

namespace CustomGUI
{
    internal sealed class NativeConstants
    {
        internal const UInt32 MA_ACTIVATE = 1;
        internal const UInt32 MA_ACTIVATEANDEAT = 2;
        internal const UInt32 MA_NOACTIVATE = 3;
        internal const UInt32 MA_NOACTIVATEANDEAT = 4;
        internal const UInt32 WM_MOUSEACTIVATE = 0x0021;

        private NativeConstants()
        {
        }
    }
}
