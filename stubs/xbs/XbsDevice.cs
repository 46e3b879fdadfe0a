/*
 * The controls of the device stand-in (stubs/xbs), for the example and the tests: not part of xbs.
 */
using System.Runtime.InteropServices;

public static class XbsDevice
{
    [DllImport("xbs")]
    public static extern void xbs_plug(int plugIn);

    [DllImport("xbs")]
    public static extern void xbs_set_pid_offset(int n);

    /// <summary>axis 0, 1, 2: the yoke's X, Y, Z.</summary>
    [DllImport("xbs")]
    public static extern void xbs_move_yoke(int axis, int position);

    [DllImport("xbs")]
    public static extern int xbs_last_frame(int index, byte[] data, int length);
}
