/*
 * On Start, enumerates top-level windows through user32, keeps the first one whose owning process
 * id matches the current process, and sets its title to PROGRAM_NAME followed by VERSION.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine.UI;

public class SetWindowText : MonoBehaviour
{
    private delegate bool EnumWindowsCallBack(IntPtr hwnd, IntPtr lParam);

    private IntPtr myWindowHandle;

    [DllImport("user32")]
    private static extern int EnumWindows(EnumWindowsCallBack lpEnumFunc, IntPtr lParam);

    [DllImport("user32")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, ref IntPtr lpdwProcessId);

    [DllImport("user32", CharSet = CharSet.Unicode)]
    private static extern bool SetWindowTextW(IntPtr hwnd, string title);

    [DllImport("user32", SetLastError = true)]
    public static extern int GetSystemMetrics(int nIndex);

    public void Start()
    {
        IntPtr processId = (IntPtr)System.Diagnostics.Process.GetCurrentProcess().Id;
        // The process id travels to the callback as lParam, and the callback stores the match in
        // myWindowHandle before SetWindowTextW runs.
        EnumWindows(EnumWindCallback, processId);
        SetWindowTextW(myWindowHandle, GData.PROGRAM_NAME + " " + GData.VERSION);
    }

    private bool EnumWindCallback(IntPtr hwnd, IntPtr lParam)
    {
        IntPtr processId = IntPtr.Zero;
        GetWindowThreadProcessId(hwnd, ref processId);
        if (processId == lParam)
        {
            myWindowHandle = hwnd;
            // Returning false stops enumeration at the first match; if nothing matches, the handle
            // stays zero.
            return false;
        }
        return true;
    }
}
