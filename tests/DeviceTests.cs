using System.IO;
using System.Reflection;
using System.Threading;
using NUnit.Framework;

public class DeviceTests : SceneTest
{
    GApi gapi;

    [SetUp]
    public void FindGApi()
    {
        // This runs before each test; the scene must hold an object named GApi with a GApi script,
        // or Get throws.
        gapi = scene.Get<GApi>("GApi");
    }

    [Test]
    public void TheDeviceIsOpenedWhenPlugged()
    {
        // Expected to be 0 at the start. One Update with the device unplugged should make it -1,
        // and one after plugging back in should restore the offset 5 set here.
        Assert.That(GData.lastPidOffset, Is.EqualTo(0));
        XbsDevice.xbs_set_pid_offset(5);
        Assert.That(gapi.InitDevice(0), Is.True);
        // InitDevice is expected to carry the device's pid offset into the dropdown.
        Assert.That(gapi.ddPidOffset.value, Is.EqualTo(5));
        Assert.That(gapi.IsConnect(0), Is.True);
        Assert.That(gapi.SendHandshakeCmd(0), Is.GreaterThan(0));
        Assert.That(LastFrame(0)[31], Is.EqualTo(0xff));

        XbsDevice.xbs_plug(0);
        Assert.That(gapi.InitDevice(0), Is.False);
        Assert.That(gapi.IsConnect(0), Is.False);
        Assert.That(gapi.OnSetMouseXY(1), Is.False);
        scene.Send("Update");
        Assert.That(GData.lastPidOffset, Is.EqualTo(-1));

        XbsDevice.xbs_plug(1);
        scene.Send("Update");
        Assert.That(GData.lastPidOffset, Is.EqualTo(5));
        Assert.That(gapi.OnSetMouseXY(1), Is.True);

        // msgThread is private, so it is fetched by reflection before Destroy; joining within
        // three seconds shows that OnDestroy stops the read thread.
        Thread readThread = (Thread)typeof(GApi).GetField("msgThread", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(gapi);
        scene.Destroy();
        Assert.That(readThread.Join(3000), Is.True);
        Assert.That(gapi.OnSetMouseXY(1), Is.False);
    }

    [Test]
    public void MouseSettingsComeBack()
    {
        Assert.That(gapi.OnSetMouseXY(3), Is.True);
        Assert.That(gapi.OnSetMouseWheel(7), Is.True);
        Assert.That(gapi.OnSetMouseKey(0x0102, 4), Is.True);
        Assert.That(gapi.OnSetMousePollingRate(1000), Is.True);
        // XY sits in the low byte and wheel in the next: 3 + (7 << 8) = 0x0703.
        Assert.That(gapi.OnGetMouseSettings(), Is.EqualTo(3 + (7 << 8)));

        Assert.That(gapi.OnSetMouseDPI(0x12345678), Is.True);
        byte[] frame = LastFrame(0);
        // DPI is expected little-endian in bytes 5 to 8, so 0x12345678 appears as 78 56 34 12.
        Assert.That(new[] { frame[5], frame[6], frame[7], frame[8] }, Is.EqualTo(new byte[] { 0x78, 0x56, 0x34, 0x12 }));
        Assert.That(frame[9], Is.EqualTo(Checksum(frame, 2, 9)));
        Assert.That(frame[10], Is.EqualTo(0xda));
    }

    [Test]
    public void KeyboardAndGameSettingsFrames()
    {
        Assert.That(gapi.OnSetKeyboardValue(0, 4, 1), Is.True);
        Assert.That(gapi.OnSetKeyboardMacro(1, 0, 4, 0, 2), Is.True);
        Assert.That(new[] { LastFrame(0)[8], LastFrame(0)[9] }, Is.EqualTo(new byte[] { 0x40, 0x00 }));
        Assert.That(gapi.OnSetKeyboardMacro(1, 0, 4, 300, 2), Is.True);
        // The fourth argument, 300, is 0x012C: its high byte with bit 7 set (0x81), then its low
        // byte 0x2C; 0 instead gives 0x40, 0x00.
        Assert.That(new[] { LastFrame(0)[8], LastFrame(0)[9] }, Is.EqualTo(new byte[] { 0x81, 0x2c }));

        Assert.That(gapi.OnSetGameSens(0x1234), Is.True);
        // 0x1234 is expected big-endian in bytes 5 and 6, after a 2 in byte 4.
        Assert.That(new[] { LastFrame(0)[4], LastFrame(0)[5], LastFrame(0)[6] }, Is.EqualTo(new byte[] { 2, 0x12, 0x34 }));
        Assert.That(gapi.OnSetGameDirect(1), Is.True);
        Assert.That(gapi.OnSetDpad(1), Is.True);
        Assert.That(gapi.OnSetGameClick(2), Is.True);
    }

    [Test]
    public void AKeyFunctionIsReadBackByTheReadThread()
    {
        Assert.That(gapi.OnSetKeyFunction(3, 5, -1, 0, 5, 0), Is.True);
        PcbIndexData unused = new PcbIndexData();
        Assert.That(gapi.OnGetKeyFunction(4, ref unused), Is.True);

        // The answer reaches GData.pcbIndexData[0, 4] through the read thread, not through the ref
        // argument, so the test waits for it instead of reading at once.
        WaitFor(() => GData.pcbIndexData[0, 4].devType == 3);
        PcbIndexData data = GData.pcbIndexData[0, 4];
        Assert.That(new[] { data.funType, data.validValue, data.releaseValue }, Is.EqualTo(new[] { 5, -1, 0 }));
        // Player 0's DirectInput id for devType 3, funType 5 and validValue -1 is expected to be
        // 11.
        Assert.That(GData.GetDInputIdByValue(0, data.devType, data.funType, data.validValue), Is.EqualTo(11));

        Assert.That(gapi.OnSetKeyMacroFunction(1, 2, 0, 4, 0, 3, 0, 1, 20), Is.True);
        byte[] frame = LastFrame(1);
        Assert.That(new[] { frame[2], frame[4], frame[5], frame[6], frame[7], frame[11], frame[12], frame[13] },
            Is.EqualTo(new byte[] { 0x02, 0xff, 3, 0, 4, 0x80, 20, 4 }));
        Assert.That(frame[14], Is.EqualTo(Checksum(frame, 2, 14)));

        XbsDevice.xbs_plug(0);
        // All three must fail once unplugged; with || a true result would skip the rest, but the
        // assertion fails either way.
        Assert.That(gapi.OnSetKeyFunction(3, 5, -1, 0, 5, 0) || gapi.OnSetKeyMacroFunction(1, 2, 0, 4, 0, 3, 0, 1, 20)
            || gapi.OnGetKeyFunction(4, ref unused), Is.False);
    }

    [Test]
    public void ARotateFunctionComesBack()
    {
        Assert.That(gapi.OnSetRotateDeviceFunction(6, 3, 170, 0x0102, 7, 0), Is.True);
        PcbIndexData data = new PcbIndexData();
        Assert.That(gapi.OnGetRotateDeviceFunction(6, ref data), Is.True);
        Assert.That(new[] { data.devType, data.funType, data.validValue, data.releaseValue }, Is.EqualTo(new[] { 6, 3, 170, 0x0102 }));

        // Both modes are expected to be 1 while plugged in, and the angle mode 0 after unplugging.
        Assert.That(gapi.OnGetRotateDeviceAngleMode(), Is.EqualTo(1));
        Assert.That(gapi.OnGetRotateDeviceHIDMode(), Is.EqualTo(1));
        XbsDevice.xbs_plug(0);
        Assert.That(gapi.OnGetRotateDeviceFunction(6, ref data), Is.False);
        Assert.That(gapi.OnGetRotateDeviceAngleMode(), Is.EqualTo(0));
    }

    [Test]
    public void TheDeviceIdentity()
    {
        Assert.That(gapi.OnSearchFirmware(), Is.True);
        Assert.That(GData.firmwareVersion, Is.EqualTo("V1.4"));

        Assert.That(gapi.OnSetDevName("Yoke", 1), Is.True);
        byte[] frame = LastFrame(2);
        // The name's characters are expected one per byte from byte 6, so "Yoke" puts 'Y' at 6 and
        // 'e' at 9, with the checksum at 10 and 0xda at 11.
        Assert.That(new[] { frame[3], frame[5], frame[6], frame[9], frame[11] }, Is.EqualTo(new byte[] { 6, 0xff, (byte)'Y', (byte)'e', 0xda }));
        Assert.That(frame[10], Is.EqualTo(Checksum(frame, 2, 10)));
        Assert.That(gapi.OnSetDevSerials("SN01", 0), Is.True);
        Assert.That(gapi.OnSetPlayerId(1), Is.True);
        XbsDevice.xbs_plug(0);
        Assert.That(gapi.OnSetPlayerId(1), Is.False);
    }

    [Test]
    public void StoredConfigurationAndLight()
    {
        Assert.That(gapi.OnGetDevConfigInfo(), Is.True);
        Assert.That(gapi.OnSaveDevConfigInfo(2), Is.True);
        Assert.That(new[] { LastFrame(2)[2], LastFrame(2)[5] }, Is.EqualTo(new byte[] { 0xa1, 2 }));
        Assert.That(gapi.OnSetLightColor(5), Is.True);
        Assert.That(new[] { LastFrame(2)[2], LastFrame(2)[4], LastFrame(2)[5] }, Is.EqualTo(new byte[] { 0x57, 3, 5 }));
        Assert.That(gapi.OnResetFactory(), Is.True);
    }

    [Test]
    public void AFirmwareUpdate()
    {
        Assert.That(gapi.OnSetBootloader(), Is.True);
        Assert.That(gapi.OpenBootloaderCommute(), Is.True);
        Assert.That(gapi.OnEnterBootloader() && gapi.OnGetAppStatus() && gapi.OnGetAppVersion() && gapi.OnGetBootloaderVersion()
            && gapi.OnCheckApp() && gapi.OnGetDevMetaData(0, 16) && gapi.OnUpdateAppInfo(1, 2, 3, 4, 5)
            && gapi.OnUpdateEncryptData("0123456789abcdef0123456789abcdef"), Is.True);

        string path = Path.GetTempFileName();
        File.WriteAllText(path, "123456789");
        Assert.That(gapi.UpdateAppInfo(path, 1, 0x0104, 0x0100), Is.True);
        byte[] frame = LastFrame(3);
        // "123456789" is the usual CRC-32 check input, whose CRC is 0xCBF43926, as CRC32 computes
        // it; bytes 12 to 15 hold the file length, 9.
        Assert.That(System.BitConverter.ToUInt32(frame, 4), Is.EqualTo(0xCBF43926));
        Assert.That(System.BitConverter.ToUInt32(frame, 12), Is.EqualTo(9));
        Assert.That(frame[18], Is.EqualTo(Checksum(frame, 2, 18)));

        byte[] package = { 1, 2, 3, 4 };
        Assert.That(gapi.SendAppPackage(false, 0, package.Length, package), Is.True);
        Assert.That(gapi.GetAppPackageResp(), Is.True);
        // There is one answer per package sent, so a second read gives false.
        Assert.That(gapi.GetAppPackageResp(), Is.False);
        Assert.That(gapi.OnSyncCmd(), Is.True);
        Assert.That(gapi.OnExitBootloader(), Is.True);
        Assert.That(LastFrame(3)[2], Is.EqualTo(0xca));

        gapi.CloseBootloaderCommute();
        // After CloseBootloaderCommute the bootloader commands fail, even with the device still
        // plugged in.
        Assert.That(gapi.SendAppPackage(false, 0, package.Length, package), Is.False);
        Assert.That(gapi.UpdateAppInfo(path, 1, 0x0104, 0x0100) || gapi.OnExitBootloader(), Is.False);
        File.Delete(path);
        XbsDevice.xbs_plug(0);
        Assert.That(gapi.OnSetBootloader(), Is.False);
    }
}
