/*
 * Drives the scene's UI components directly and checks three things after each step: what the
 * labels and colours show, what is stored in GData, and which frames reach the device. Each test
 * starts from the fresh scene that SceneTest builds. Most tests then pick a player, a mode and a
 * pin through ChoosePin, act on a key panel, and read back the PcbIndexData fields and the last
 * frame on device index 1 or 2. Setup does not reset Input, so the tests that set axes or keys put
 * them back afterwards. Console output is redirected only inside one test and is restored there.
 */
using System.IO;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UiTests : SceneTest
{
    /// <summary>
    /// A key that no pin uses is expected in this colour: white with zero alpha, so its image is
    /// invisible. A bound key's image has alpha 1.
    /// </summary>
    static readonly Color Free = new Color32(255, 255, 255, 0);

    /// <summary>
    /// Puts a pin into the waiting state for player 0. Pins are named "Pin" plus their index, and
    /// the same index is passed to OnClickButton.
    /// </summary>
    void ChoosePin(int mode, int pin)
    {
        scene.Get<PlayerSelect>("PlayerSelect").SetPlayer(0);
        scene.Get<ModeSelect>("ModeSelect").OnClickMode(mode);
        scene.Get<ButtonPcbIndex>("Pin" + pin).OnClickButton(pin);
    }

    [Test]
    public void ChoosingAModeShowsItAndItsPanel()
    {
        ModeSelect modeSelect = scene.Get<ModeSelect>("ModeSelect");
        // Before any choice, the mode tip reads NONE.
        Assert.That(TextOf("txtCurrModeTips"), Is.EqualTo("NONE"));

        modeSelect.OnClickMode(2);

        Assert.That(GData.currMode, Is.EqualTo(2));
        Assert.That(TextOf("txtCurrModeTips"), Is.EqualTo("Xbox"));
        Assert.That(TextOf("txtProductName"), Is.EqualTo("TS-RT-JK #"));
        Assert.That(scene.objects["PannelX"].activeSelf, Is.True);
        Assert.That(scene.objects["PannelMk"].activeSelf || scene.objects["PannelDm"].activeSelf, Is.False);
        Assert.That(scene.objects["Controller"].activeSelf && !scene.objects["Board"].activeSelf, Is.True);

        // Overwriting the label and hiding the panel lets the test show that choosing the mode
        // that is already current changes neither of them.
        scene.Get<Text>("txtCurrModeTips").text = "unchanged";
        scene.objects["PannelX"].SetActive(false);
        modeSelect.OnClickMode(2);
        Assert.That(TextOf("txtCurrModeTips"), Is.EqualTo("unchanged"));
        Assert.That(scene.objects["PannelX"].activeSelf, Is.False);
    }

    [Test]
    public void ShowBoardTogglesTheViews()
    {
        PannelSelect pannelSelect = scene.Get<PannelSelect>("PannelSelect");
        Button toggle = scene.Get<Button>("btnShowBoard");

        // The board and controller views are mirror images. The toggle's label names the view it
        // would switch to, and its text turns black while the toggle is pressed.
        pannelSelect.ShowBoard(true);
        Assert.That(GData.bShowBoard, Is.True);
        Assert.That(scene.objects["Board"].activeSelf && !scene.objects["Controller"].activeSelf, Is.True);
        Assert.That(toggle.GetComponent<Image>().color, Is.EqualTo(toggle.colors.pressedColor));
        Assert.That(TextOf("btnShowBoardText"), Is.EqualTo("Show Controller"));
        Assert.That(scene.Get<Text>("btnShowBoardText").color, Is.EqualTo(Color.black));

        pannelSelect.ShowBoard(false);
        Assert.That(GData.bShowBoard, Is.False);
        Assert.That(!scene.objects["Board"].activeSelf && scene.objects["Controller"].activeSelf, Is.True);
        Assert.That(toggle.GetComponent<Image>().color, Is.EqualTo(toggle.colors.normalColor));
        Assert.That(TextOf("btnShowBoardText"), Is.EqualTo("Show Board"));
        Assert.That(scene.Get<Text>("btnShowBoardText").color, Is.EqualTo(Color.white));
    }

    [Test]
    public void SetPlayerHighlightsAndChoosesThePlayer()
    {
        Button player = scene.Get<Button>("btnPlayer0");

        scene.Get<PlayerSelect>("PlayerSelect").SetPlayer(0);
        Assert.That(GData.currPlayer, Is.EqualTo(0));
        Assert.That(player.GetComponent<Image>().color, Is.EqualTo(player.colors.pressedColor));
        Assert.That(scene.Get<Text>("btnPlayer0Text").color, Is.EqualTo(Color.black));

        // -1 clears the choice and returns the button to its normal colour.
        scene.Get<PlayerSelect>("PlayerSelect").SetPlayer(-1);
        Assert.That(GData.currPlayer, Is.EqualTo(-1));
        Assert.That(player.GetComponent<Image>().color, Is.EqualTo(player.colors.normalColor));
    }

    [Test]
    public void AClickedPinWaitsAndClickedAgainIsCleared()
    {
        ButtonPcbIndex pin = scene.Get<ButtonPcbIndex>("Pin3");
        Assert.That(pin.GetState(), Is.EqualTo(0));
        Assert.That(TextOf("Pin3Text"), Is.EqualTo("Empty"));
        // A stale value on the pin lets the test see that starting the pin's setup resets
        // validValue to 0.
        GData.pcbIndexData[0, 3].validValue = 9;

        ChoosePin(0, 3);
        Assert.That(pin.GetState(), Is.EqualTo(1));
        Assert.That(TextOf("Pin3Text"), Is.EqualTo("Press\nany key"));
        Assert.That(GData.currSetPcbIndex, Is.EqualTo(3));
        Assert.That(GData.currPcbButton, Is.SameAs(scene.Get<Button>("Pin3")));
        Assert.That(GData.pcbIndexData[0, 3].validValue, Is.EqualTo(0));
        // Starting a pin's setup sends a frame on device index 2. The test expects bytes 2, 4, 5,
        // 6 and 11 to be 0x01, 1, 1, 2 and 4.
        byte[] frame = LastFrame(2);
        Assert.That(new[] { frame[2], frame[4], frame[5], frame[6], frame[11] }, Is.EqualTo(new byte[] { 0x01, 1, 1, 2, 4 }));

        // A second click on the waiting pin cancels the setup and clears both the index and the
        // button reference.
        pin.OnClickButton(3);
        Assert.That(pin.GetState(), Is.EqualTo(0));
        Assert.That(TextOf("Pin3Text"), Is.EqualTo("Empty"));
        Assert.That(GData.currSetPcbIndex, Is.EqualTo(-1));
        Assert.That(GData.currPcbButton, Is.Null);

        // SetPress only scales the pin's frame: 1 shows it at full size and 0 shrinks it to
        // nothing.
        pin.SetPress(1);
        Assert.That(scene.objects["Pin3Frame"].transform.localScale, Is.EqualTo(Vector3.one));
        pin.SetPress(0);
        Assert.That(scene.objects["Pin3Frame"].transform.localScale, Is.EqualTo(Vector3.zero));
    }

    [Test]
    public void ABoundPinClickedFreesItsKey()
    {
        ChoosePin(0, 2);
        // Binding key 58 makes its panel image opaque.
        scene.Get<PannelMk>("PannelMk").OnClickKey(58);
        Assert.That(scene.Get<Image>("PannelMkKey58").color.a, Is.EqualTo(1f));

        // Clicking a pin that is already bound puts it back into the waiting state and releases
        // its key. The key's image returns to Free and IsKeyUsed reports the key as unused.
        scene.Get<ButtonPcbIndex>("Pin2").OnClickButton(2);

        Assert.That(TextOf("Pin2Text"), Is.EqualTo("Press\nany key"));
        Assert.That(scene.Get<Image>("PannelMkKey58").color, Is.EqualTo(Free));
        Assert.That(GData.IsKeyUsed(58), Is.False);
    }

    [Test]
    public void AKeyBindsThePinAndReachesTheDevice()
    {
        PannelMk pannelMk = scene.Get<PannelMk>("PannelMk");
        ChoosePin(0, 0);
        // Key 58 is shown as A and stored as devType 2, funType 0 and validValue 4. Binding ends
        // the pin's setup, so currSetPcbIndex returns to -1.
        pannelMk.OnClickKey(58);

        Assert.That(TextOf("Pin0Text"), Is.EqualTo("A"));
        Assert.That(GData.currSetPcbIndex, Is.EqualTo(-1));
        PcbIndexData data = GData.pcbIndexData[0, 0];
        Assert.That(new[] { data.devType, data.funType, data.validValue, data.keyId }, Is.EqualTo(new[] { 2, 0, 4, 58 }));
        PcbIndexData onDevice = new PcbIndexData();
        // Reading the pin back from the device must succeed and return the same three values that
        // GData holds.
        Assert.That(GApi.Instance.OnGetRotateDeviceFunction(0, ref onDevice), Is.True);
        Assert.That(new[] { onDevice.devType, onDevice.funType, onDevice.validValue }, Is.EqualTo(new[] { 2, 0, 4 }));
        // The binding frame goes to index 1. Byte 10 is expected as 1 here, against 5 for the
        // mouse key, 6 for DirectInput and 8 for Xbox in the tests below.
        byte[] frame = LastFrame(1);
        Assert.That(new[] { frame[0], frame[2], frame[4], frame[5], frame[6], frame[10] }, Is.EqualTo(new byte[] { 33, 0x01, 2, 0, 4, 1 }));

        // Left Shift (0xE1) stores its modifier bit.
        scene.Get<ButtonPcbIndex>("Pin1").OnClickButton(1);
        pannelMk.OnClickKey(73);
        Assert.That(new[] { GData.pcbIndexData[0, 1].funType, GData.pcbIndexData[0, 1].validValue }, Is.EqualTo(new[] { 1, 0x02 }));
    }

    [Test]
    public void AUsedKeyGivesATipAndBindsNothing()
    {
        PannelMk pannelMk = scene.Get<PannelMk>("PannelMk");
        ChoosePin(0, 0);
        pannelMk.OnClickKey(58);
        // Pin 1 is put into waiting while key 58 is still held by pin 0.
        scene.Get<ButtonPcbIndex>("Pin1").OnClickButton(1);

        // A key already held by another pin is refused: the tip is shown, and pin 1 stays waiting
        // with validValue 0.
        pannelMk.OnClickKey(58);

        Assert.That(TextOf("txtTips"), Is.EqualTo("Tips:Key has been set."));
        Assert.That(TextOf("Pin1Text"), Is.EqualTo("Press\nany key"));
        Assert.That(GData.currSetPcbIndex, Is.EqualTo(1));
        Assert.That(GData.pcbIndexData[0, 1].validValue, Is.EqualTo(0));
    }

    [Test]
    public void AMouseFunctionGoesOutAsAKeyFunction()
    {
        ChoosePin(0, 4);
        // Key 105 is a mouse click, shown as Click-L and stored as devType 1 and funType 2. It is
        // still sent in the same kind of frame on index 1 as a keyboard key.
        scene.Get<PannelMk>("PannelMk").OnClickKey(105);

        Assert.That(TextOf("Pin4Text"), Is.EqualTo("Click-L"));
        PcbIndexData data = GData.pcbIndexData[0, 4];
        Assert.That(new[] { data.devType, data.funType, data.validValue, data.keyId }, Is.EqualTo(new[] { 1, 2, 1, 105 }));
        byte[] frame = LastFrame(1);
        Assert.That(new[] { frame[0], frame[2], frame[4], frame[5], frame[6], frame[10] }, Is.EqualTo(new byte[] { 33, 0x01, 1, 2, 1, 5 }));
    }

    [Test]
    public void SetKeyRecordsWithoutSendingAndResetAllFreesTheKeys()
    {
        PannelMk pannelMk = scene.Get<PannelMk>("PannelMk");
        ChoosePin(0, 6);
        // The frame from before SetKey is kept so the test can show that SetKey sends nothing on
        // index 2. SetKey only labels the pin and stores the value, which is 22 for key 59.
        byte[] before = LastFrame(2);
        pannelMk.SetKey(59);

        Assert.That(TextOf("Pin6Text"), Is.EqualTo("S"));
        Assert.That(GData.pcbIndexData[0, 6].validValue, Is.EqualTo(22));
        Assert.That(LastFrame(2), Is.EqualTo(before));
        // ResetAll returns key 59's image to Free, even though it was set through SetKey.
        pannelMk.ResetAll();
        Assert.That(scene.Get<Image>("PannelMkKey59").color, Is.EqualTo(Free));
    }

    [Test]
    public void DirectInputBindsForPlayerZeroOnly()
    {
        PannelDm pannelDm = scene.Get<PannelDm>("PannelDm");
        // Mode 1 is the DirectInput panel.
        ChoosePin(1, 5);

        // Key 30 is refused here: the pin keeps waiting and the key image stays Free.
        pannelDm.OnClickKey(30);
        Assert.That(TextOf("Pin5Text"), Is.EqualTo("Press\nany key"));
        Assert.That(scene.Get<Image>("PannelDmKey30").color, Is.EqualTo(Free));

        // Key 11 binds as ZR-1 with devType 3, funType 5 and validValue -1, and its label text
        // turns black.
        pannelDm.OnClickKey(11);
        Assert.That(TextOf("Pin5Text"), Is.EqualTo("ZR-1"));
        Assert.That(scene.Get<Text>("PannelDmKey11Text").color, Is.EqualTo(Color.black));
        PcbIndexData data = GData.pcbIndexData[0, 5];
        Assert.That(new[] { data.devType, data.funType, data.validValue }, Is.EqualTo(new[] { 3, 5, -1 }));
        // A validValue of -1 is expected as 0xff in both bytes 6 and 7 of the frame.
        byte[] frame = LastFrame(1);
        Assert.That(new[] { frame[4], frame[5], frame[6], frame[7], frame[10] }, Is.EqualTo(new byte[] { 3, 5, 0xff, 0xff, 6 }));

        // Unbinding returns the key's label text to Free.
        pannelDm.OnUnbindKey(11);
        Assert.That(scene.Get<Text>("PannelDmKey11Text").color, Is.EqualTo(Free));
    }

    [Test]
    public void XboxBindsAndSetKeyStoresTheAxisEnds()
    {
        PannelX pannelX = scene.Get<PannelX>("PannelX");
        // Mode 2 is Xbox. Key 7 binds as A with devType 6, funType 6 and validValue 12, and byte
        // 10 of its frame is expected as 8.
        ChoosePin(2, 7);
        pannelX.OnClickKey(7);

        Assert.That(TextOf("Pin7Text"), Is.EqualTo("A"));
        PcbIndexData data = GData.pcbIndexData[0, 7];
        Assert.That(new[] { data.devType, data.funType, data.validValue }, Is.EqualTo(new[] { 6, 6, 12 }));
        byte[] frame = LastFrame(1);
        Assert.That(new[] { frame[4], frame[5], frame[6], frame[10] }, Is.EqualTo(new byte[] { 6, 6, 12, 8 }));

        // SetKey on keys 11 and 12 stores the two ends of an axis as -10 and 10.
        scene.Get<ButtonPcbIndex>("Pin8").OnClickButton(8);
        pannelX.SetKey(11);
        Assert.That(GData.pcbIndexData[0, 8].validValue, Is.EqualTo(-10));
        scene.Get<ButtonPcbIndex>("Pin9").OnClickButton(9);
        pannelX.SetKey(12);
        Assert.That(GData.pcbIndexData[0, 9].validValue, Is.EqualTo(10));
    }

    [Test]
    public void DeviceValuesMapBackToPanelIds()
    {
        // Each lookup turns stored device values back into the panel's key id and returns -1 when
        // nothing matches. The first three lookups mirror the bindings of keys 58, 73 and 105
        // above.
        Assert.That(GData.GetKeyboardIdByValue(2, 0, 4), Is.EqualTo(58));
        Assert.That(GData.GetKeyboardIdByValue(2, 1, 0x02), Is.EqualTo(73));
        Assert.That(GData.GetKeyboardIdByValue(1, 2, 1), Is.EqualTo(105));
        Assert.That(GData.GetKeyboardIdByValue(2, 0, 3), Is.EqualTo(-1));
        // The DirectInput and Xbox lookups take a leading 0 and a fourth value. validValue -1 with
        // funType 5 maps to DirectInput key 11, and -10 with funType 3 maps to Xbox key 11.
        Assert.That(GData.GetDInputIdByValue(0, 3, 5, -1), Is.EqualTo(11));
        Assert.That(GData.GetDInputIdByValue(0, 1, 3, -1), Is.EqualTo(56));
        Assert.That(GData.GetDInputIdByValue(0, 3, 7, 13), Is.EqualTo(-1));
        Assert.That(GData.GetXboxIdByValue(0, 6, 3, -10), Is.EqualTo(11));
        Assert.That(GData.GetXboxIdByValue(0, 6, 6, 12), Is.EqualTo(7));
        Assert.That(GData.GetXboxIdByValue(0, 6, 6, 99), Is.EqualTo(-1));

        // IsKeyUsed looks across pins: key 58 counts as used once pin 15, which no other step
        // touches, holds it with a non-zero value.
        Assert.That(GData.IsKeyUsed(58), Is.False);
        GData.pcbIndexData[0, 15].keyId = 58;
        GData.pcbIndexData[0, 15].validValue = 4;
        Assert.That(GData.IsKeyUsed(58), Is.True);
    }

    [Test]
    public void TheJoystickTestShowsAxesAndPressedButtons()
    {
        // Axis values -1, 0, 0.5 and 1 are expected as 0, 127, 191 and 255, and full X with full
        // negative Y puts the mark at (165, -165). Key code 330 + 20 + 2 is joystick 1's button 2
        // in Unity's KeyCode numbering.
        Input.SetAxis("Horizontal", 1f);
        Input.SetAxis("Vertical", -1f);
        Input.SetAxis("3rdAxis", 0.5f);
        Input.SetKey((KeyCode)(330 + 20 + 2), true);
        scene.Send("Update");

        Assert.That(new[] { TextOf("TestJoystickX"), TextOf("TestJoystickY"), TextOf("TestJoystickZ"), TextOf("TestJoystickZR") },
            Is.EqualTo(new[] { "255", "0", "191", "127" }));
        Assert.That(scene.objects["TestJoystickXYMark"].transform.localPosition, Is.EqualTo(new Vector3(165, -165, 0)));
        Assert.That(scene.Get<Image>("TestJoystickButton2").color, Is.EqualTo(Color.red));
        Assert.That(scene.Get<Image>("TestJoystickButton1").color, Is.EqualTo(Color.white));

        // Turning the panel off and on, with no Update between, resets the readout to 127, the
        // mark to zero and the buttons to white.
        Input.SetKey((KeyCode)(330 + 20 + 2), false);
        scene.objects["TestJoystick"].SetActive(false);
        scene.objects["TestJoystick"].SetActive(true);
        Assert.That(TextOf("TestJoystickX"), Is.EqualTo("127"));
        Assert.That(scene.objects["TestJoystickXYMark"].transform.localPosition, Is.EqualTo(Vector3.zero));
        Assert.That(scene.Get<Image>("TestJoystickButton2").color, Is.EqualTo(Color.white));
        // Setup does not reset Input, so the axes are put back to zero for later tests.
        Input.SetAxis("Horizontal", 0f);
        Input.SetAxis("Vertical", 0f);
        Input.SetAxis("3rdAxis", 0f);
    }

    [Test]
    public void TestShowsTheAxes()
    {
        Input.SetAxis("Horizontal", 0.5f);
        scene.Send("Update");
        // Horizontal is reset before the asserts, and the label still shows 0.5, because it keeps
        // what the last Update read.
        Input.SetAxis("Horizontal", 0f);

        Assert.That(TextOf("TestX"), Is.EqualTo("X:0.5"));
        Assert.That(TextOf("TestY"), Is.EqualTo("Y:0"));
    }

    [Test]
    public void CalibrationShowsTheYokeSamples()
    {
        Flightyoke yoke = scene.Get<Flightyoke>("Flightyoke");
        // X, Y and Z start at 500, 600 and 700 before calibration begins.
        XbsDevice.xbs_move_yoke(0, 500);
        XbsDevice.xbs_move_yoke(1, 600);
        XbsDevice.xbs_move_yoke(2, 700);

        // Starting calibration sends 0x55 in byte 2 of a frame on index 2 and relabels the button.
        yoke.SetCorrectDataState();
        Assert.That(LastFrame(2)[2], Is.EqualTo(0x55));
        Assert.That(TextOf("btnCorrectDataText"), Is.EqualTo("Stop correction"));
        // X then moves below and above its start, and Z moves to 65000. X's three slots are
        // expected to show 100, 500 and 900, and Y, which never moves, shows 600 in slot 0.
        XbsDevice.xbs_move_yoke(0, 100);
        XbsDevice.xbs_move_yoke(0, 900);
        XbsDevice.xbs_move_yoke(2, 65000);
        // The samples arrive on the read thread, so each poll sends Update to copy them into the
        // labels. Polling stops once X0 shows 100 or three seconds pass.
        WaitFor(() => { scene.Send("Update"); return TextOf("CorrectX0") == "100"; });
        Assert.That(new[] { TextOf("CorrectX1"), TextOf("CorrectX2"), TextOf("CorrectY0"), TextOf("CorrectZ2") },
            Is.EqualTo(new[] { "500", "900", "600", "65000" }));

        // Stopping sends 0x56 and restores the label. After the next Update, the checked slots
        // read 0.
        yoke.SetCorrectDataState();
        Assert.That(LastFrame(2)[2], Is.EqualTo(0x56));
        Assert.That(TextOf("btnCorrectDataText"), Is.EqualTo("Correction data"));
        scene.Send("Update");
        Assert.That(new[] { TextOf("CorrectX0"), TextOf("CorrectY1"), TextOf("CorrectZ2") }, Is.EqualTo(new[] { "0", "0", "0" }));
    }

    [Test]
    public void DropEventLogsOnlyAChangedValue()
    {
        // Console output is captured into a string and restored in finally, so a failing step
        // cannot leave it redirected.
        TextWriter console = System.Console.Out;
        StringWriter log = new StringWriter();
        System.Console.SetOut(log);
        try
        {
            DropEvent dropEvent = scene.Get<DropEvent>("ddPidOffset");
            dropEvent.OnSelect(new BaseEventData());
            // Changing the dropdown's value between calls is what makes the second call log it.
            dropEvent.drop.value = 2;
            dropEvent.OnSelect(new BaseEventData());
            dropEvent.OnSelect(new BaseEventData());
        }
        finally
        {
            System.Console.SetOut(console);
        }
        // Every OnSelect writes 123. Only the call that first sees value 2 also writes OnSelect=2;
        // the repeat with the same value does not. The final empty entry comes from the trailing
        // newline.
        Assert.That(log.ToString().Split('\n'), Is.EqualTo(new[] { "123", "123", "OnSelect=2", "123", "" }));
    }

    [Test]
    public void ButtonBaseStartsInTheNormalColour()
    {
        Image image = scene.Get<Image>("btnMode1");
        // Awake on the button resets its image from the red set here to the button's normal
        // colour.
        image.color = Color.red;

        scene.objects["btnMode1"].SendMessage("Awake");

        Assert.That(image.color, Is.EqualTo(scene.Get<Button>("btnMode1").colors.normalColor));
    }
}
