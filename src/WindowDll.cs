/*
 * The [In, Out] attribute marshals the OpenFileName object both ways, so what the dialog writes
 * into it comes back to the caller.
 */
using System.Runtime.InteropServices;

//通过API函数打开本机的windows窗体，让用户选择本机的文件
public class WindowDll
{
    [DllImport("Comdlg32.dll", SetLastError = true, ThrowOnUnmappableChar = true, CharSet = CharSet.Auto)]
    public static extern bool GetOpenFileName([In, Out] OpenFileName ofn);
}
