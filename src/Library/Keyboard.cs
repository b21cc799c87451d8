/*
 * Sends one Up or Down key press and release, choosing the method by platform. Any platform not
 * reported as Unix uses keybd_event with virtual-key codes. Unix opens the default X display, maps
 * the keysym to a keycode for the current keyboard map, and fakes the press and release through
 * XTest.
 */
using System;
using System.Runtime.InteropServices;

namespace DalnoVia.Library
{
    /// <summary>
    /// Arrow keys sent as real key input to the open menu, so the mouse wheel moves its highlight:
    /// keybd_event on Windows, the X server's XTest extension elsewhere (SendKeys does not reach
    /// Mono's menus).
    /// </summary>
    public static class Keyboard
    {
        /// <summary>
        /// These are Windows virtual-key codes; KEYEVENTF_KEYUP marks the release half of a key
        /// stroke.
        /// </summary>
        private const byte VK_UP = 0x26;
        private const byte VK_DOWN = 0x28;
        private const uint KEYEVENTF_KEYUP = 0x2;
        /// <summary>
        /// These are X keysyms, which are turned into a keycode of the current keyboard map before
        /// sending.
        /// </summary>
        private const int XK_Up = 0xff52;
        private const int XK_Down = 0xff54;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, UIntPtr delay);

        public static void KeyUp()
        {
            Press(VK_UP, XK_Up);
        }

        public static void KeyDown()
        {
            Press(VK_DOWN, XK_Down);
        }

        private static void Press(byte virtualKey, int keysym)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                keybd_event(virtualKey, 0, 0, UIntPtr.Zero);
                keybd_event(virtualKey, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                return;
            }
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            // If no X display can be opened, nothing is sent and no error is raised.
            if (display == IntPtr.Zero) return;
            uint keycode = XKeysymToKeycode(display, (IntPtr)keysym);
            XTestFakeKeyEvent(display, keycode, true, UIntPtr.Zero);
            XTestFakeKeyEvent(display, keycode, false, UIntPtr.Zero);
            // The display is opened and closed for each key press, so nothing is held between
            // calls.
            XCloseDisplay(display);
        }
    }
}
