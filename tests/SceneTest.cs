using System;
using System.Diagnostics;
using System.Threading;
using NUnit.Framework;
using UnityEngine.UI;

/// <summary>
/// Each test runs on the example's scene, started as the program starts (Awake, Start), with the
/// device stand-in plugged in, and destroys it after.
/// </summary>
public class SceneTest
{
    protected Scene scene;

    [SetUp]
    public void StartScene()
    {
        GData.currPlayer = -1;
        GData.currMode = -1;
        GData.bShowBoard = false;
        GData.currSetPcbIndex = -1;
        GData.currPcbButton = null;
        GData.pcbIndexData = new PcbIndexData[GData.PCB_PLAYER_NUM, GData.PCB_INDEX_NUM];
        GData.PID[0] = 0x2010;
        GData.isCorrectData = false;
        GData.firmwareVersion = string.Empty;
        XbsDevice.xbs_plug(1);
        XbsDevice.xbs_set_pid_offset(0);
        scene = Scene.Build();
        scene.Send("Awake");
        scene.Send("Start");
    }

    [TearDown]
    public void DestroyScene()
    {
        scene.Destroy();
    }

    protected string TextOf(string name)
    {
        return scene.Get<Text>(name).text;
    }

    /// <summary>The last frame the device took on an index.</summary>
    protected static byte[] LastFrame(int index)
    {
        byte[] frame = new byte[64];
        XbsDevice.xbs_last_frame(index, frame, frame.Length);
        return frame;
    }

    /// <summary>The frame's checksum: the two's complement of the sum of bytes from..to-1.</summary>
    protected static byte Checksum(byte[] frame, int from, int to)
    {
        int sum = 0;
        for (int i = from; i < to; i++)
            sum += frame[i];
        return (byte)-sum;
    }

    /// <summary>Waits for what the read thread does, three seconds at most.</summary>
    protected static void WaitFor(Func<bool> condition)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!condition() && watch.ElapsedMilliseconds < 3000)
            Thread.Sleep(10);
        Assert.That(condition(), Is.True);
    }
}
