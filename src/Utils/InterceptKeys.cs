using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace YAWD.Utils
{
    /// <summary>
    /// Low-level keyboard hook (WH_KEYBOARD_LL) that sees every key before the focused window.
    /// </summary>
    public static class InterceptKeys
    {
        public delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        private const int WhKeyboardLl = 13;
        private const uint MapvkVkToChar = 2;
        public const int WmKeydown = 0x0100;

        /// <summary>
        /// Installs the hook for the whole desktop; the returned handle is released with
        /// UnhookWindowsHookEx.
        /// </summary>
        public static IntPtr SetHook(LowLevelKeyboardProc proc)
        {
            using (var curProcess = Process.GetCurrentProcess())
            using (var curModule = curProcess.MainModule)
            {
                return SetWindowsHookEx(WhKeyboardLl, proc, GetModuleHandle(curModule.ModuleName), 0);
            }
        }

        /// <summary>
        /// The character that the key types without Shift on the current layout (uppercase for a
        /// letter), or '\0' for a key that types none, such as Shift.
        /// </summary>
        public static char KeyChar(int vkCode)
        {
            return (char)MapVirtualKey((uint)vkCode, MapvkVkToChar);
        }

        /// <summary>
        /// The text as its keys type it one by one: each character becomes KeyChar of its key.
        /// </summary>
        public static string KeyChars(string text)
        {
            return new string(text.Select(c => KeyChar(VkKeyScan(c) & 0xff)).ToArray());
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern short VkKeyScan(char ch);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);
    }
}
