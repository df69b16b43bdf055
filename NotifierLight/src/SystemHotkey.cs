/*
 * Registers and unregisters system-wide hot keys for a form through user32, splitting a WinForms
 * Keys value into a virtual key code and modifier flags. WM_HOTKEY is the message the form
 * receives when such a key is pressed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Linq.Expressions;

namespace NotifierLight
{
	internal class SystemHotkey
    {


        [DllImport("user32.dll")]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll")]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private static readonly int MOD_ALT = 0x0001;
        private static readonly int MOD_CONTROL = 0x0002;
        private static readonly int MOD_SHIFT = 0x0004;
        public static readonly int WM_HOTKEY = 0x0312;

        public static void Register(Form aWindow, Keys aKeys, int aId)
        {
            // This strips the modifiers to leave the key code. With no key, or with none of Alt,
            // Control or Shift, nothing is registered, so plain F5 is ignored while Ctrl+F5 is
            // registered.
            var key = aKeys & Keys.KeyCode;

            if (key == Keys.None)
                return;

            int modifiers = 0;

            if (aKeys.HasFlag(Keys.Alt))
                modifiers |= MOD_ALT;

            if (aKeys.HasFlag(Keys.Control))
                modifiers |= MOD_CONTROL;

            if (aKeys.HasFlag(Keys.Shift))
                modifiers |= MOD_SHIFT;

            if (modifiers == 0)
                return;

            RegisterHotKey(aWindow.Handle, aId, modifiers, (int)key);
        }

        public static void Unregister(Form aForm, int aId)
        {
            UnregisterHotKey(aForm.Handle, aId);
        }

    }
}
