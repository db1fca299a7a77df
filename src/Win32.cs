/*
 * Declares FindWindow and SendMessage from user32.dll as P/Invoke methods, with CharSet.Auto
 * choosing the Unicode entry points on current Windows.
 */
using System;
using System.Runtime.InteropServices;

namespace Quanotra
{
    /// <summary>
    /// Functiile din user32.dll folosite de QuanotraInstance
    /// </summary>
    public class Win32
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam);
    }
}
