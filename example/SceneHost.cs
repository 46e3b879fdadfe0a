/*
 * Does Unity's part for the scripts, since the scene is not written: builds the objects the scene
 * holds, wired as the scripts' public fields expect, runs Awake and Start, then reads commands
 * from standard input, one a line, and runs one Update frame after each, at about 60 frames a
 * second (README: the start).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Objects are found by name in objects; Send starts from the parentless ones in roots, and Call,
/// Show and Get all read the same dictionary.
/// </summary>
public class Scene
{
    /// <summary>
    /// A repeated name overwrites the entry, so Get, Call and Show reach only the newer object, and
    /// Destroy never sends OnDestroy to the older one.
    /// </summary>
    public readonly Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
    readonly List<GameObject> roots = new List<GameObject>();

    public T Get<T>(string name) where T : class
    {
        // An unknown name throws KeyNotFoundException; an object without a T gives null.
        return objects[name].GetComponent<T>();
    }

    GameObject Add(string name, GameObject parent)
    {
        GameObject obj = new GameObject(name);
        objects[name] = obj;
        // A null parent makes a root, which Send reaches directly; any other object is reached
        // only through its parent's broadcast, after the parent itself.
        if (parent == null)
            roots.Add(obj);
        else
            obj.transform.SetParent(parent.transform);
        return obj;
    }

    Text AddText(string name, GameObject parent, string text)
    {
        Text txt = Add(name, parent).AddComponent<Text>();
        txt.text = text;
        return txt;
    }

    /// <summary>A button: its Image and Button, and its caption in a child Text.</summary>
    Button AddButton(string name, GameObject parent, string caption)
    {
        // The Image goes on before the caption child, so Show lists the button's image line ahead
        // of its caption, and GetComponentInChildren<Text> on the button finds the child named
        // name + "Text".
        GameObject obj = Add(name, parent);
        obj.AddComponent<Image>();
        AddText(name + "Text", obj, caption);
        return obj.AddComponent<Button>();
    }

    /// <summary>A panel's key buttons, free: image and caption transparent.</summary>
    GameObject AddKeyPanel(string name, GameObject parent, string[] captions)
    {
        GameObject panel = Add(name, parent);
        for (int i = 0; i < captions.Length; i++)
        {
            Button btn = AddButton(name + "Key" + i, panel, captions[i]);
            // Alpha 0 on the key's image and caption alike, so Show reports each as RGBA(1.000,
            // 1.000, 1.000, 0.000).
            btn.GetComponent<Image>().color = new Color32(255, 255, 255, 0);
            btn.GetComponentInChildren<Text>().color = new Color32(255, 255, 255, 0);
        }
        return panel;
    }

    TestJoystick AddJoystick(string name, GameObject parent, bool autoCheck)
    {
        GameObject obj = Add(name, parent);
        TestJoystick joystick = obj.AddComponent<TestJoystick>();
        joystick.bAutoCheck = autoCheck;
        // Twelve button images, each with a caption "1" to "12" in a child, then four axis texts
        // starting at "127"; the four marks are bare objects whose transforms go to the script.
        joystick.imgButtons = new Image[12];
        joystick.txtButtons = new Text[12];
        for (int i = 0; i < 12; i++)
        {
            joystick.imgButtons[i] = Add(name + "Button" + i, obj).AddComponent<Image>();
            joystick.txtButtons[i] = AddText(name + "Button" + i + "Text", joystick.imgButtons[i].gameObject, (i + 1).ToString());
        }
        joystick.txtAsixX = AddText(name + "X", obj, "127");
        joystick.txtAsixY = AddText(name + "Y", obj, "127");
        joystick.txtAsixZ = AddText(name + "Z", obj, "127");
        joystick.txtAsixZR = AddText(name + "ZR", obj, "127");
        joystick.tfAsixXY = Add(name + "XYMark", obj).transform;
        joystick.tfAsixZ = Add(name + "ZMark", obj).transform;
        joystick.tfAsixZR = Add(name + "ZRMark", obj).transform;
        joystick.tfAsixVision = Add(name + "VisionMark", obj).transform;
        return joystick;
    }

    /// <summary>
    /// Only public fields are wired here, and no script has run yet: the stub's AddComponent calls
    /// no Awake, so Main sends Awake and Start once the whole tree exists.
    /// </summary>
    public static Scene Build()
    {
        Scene s = new Scene();

        GameObject gapiObj = s.Add("GApi", null);
        GApi gapi = gapiObj.AddComponent<GApi>();
        GameObject ddObj = s.Add("ddPidOffset", gapiObj);
        gapi.ddPidOffset = ddObj.AddComponent<Dropdown>();
        ddObj.AddComponent<DropEvent>().drop = gapi.ddPidOffset;

        s.Add("SetWindowText", null).AddComponent<SetWindowText>();

        GameObject selObj = s.Add("PannelSelect", null);
        PannelSelect pannelSelect = selObj.AddComponent<PannelSelect>();
        GameObject controller = s.Add("Controller", selObj);
        // Board is added after Controller, so Controller comes first under PannelSelect in
        // broadcast order, although objBoradPannel lists Board at index 0.
        pannelSelect.objBoradPannel = new GameObject[] { s.Add("Board", selObj), controller };
        PannelMk pannelMk = s.AddKeyPanel("PannelMk", controller, GData.KEYBOARD_NAMES).AddComponent<PannelMk>();
        pannelMk.txtTips = s.AddText("txtTips", pannelMk.gameObject, string.Empty);
        PannelDm pannelDm = s.AddKeyPanel("PannelDm", controller, GData.DINPUT_NAMES).AddComponent<PannelDm>();
        PannelX pannelX = s.AddKeyPanel("PannelX", controller, GData.XBOX_NAMES).AddComponent<PannelX>();
        // Indices 0, 1 and 2 are the keyboard/mouse, DirectInput and Xbox panels, in the same
        // order as the mode buttons built below.
        pannelSelect.objController = new GameObject[] { pannelMk.gameObject, pannelDm.gameObject, pannelX.gameObject };
        pannelSelect.btnShowBoard = s.AddButton("btnShowBoard", selObj, "Show Board");

        GameObject modeObj = s.Add("ModeSelect", null);
        ModeSelect modeSelect = modeObj.AddComponent<ModeSelect>();
        string[] modes = { "Keyboard/Mouse", "DirectInput", "Xbox" };
        modeSelect.btnModes = new Button[modes.Length];
        for (int i = 0; i < modes.Length; i++)
        {
            modeSelect.btnModes[i] = s.AddButton("btnMode" + i, modeObj, modes[i]);
            modeSelect.btnModes[i].gameObject.AddComponent<ButtonBase>();
        }
        modeSelect.PannelSel = pannelSelect;
        modeSelect.txtCurrModeTips = s.AddText("txtCurrModeTips", modeObj, string.Empty);
        modeSelect.txtProductName = s.AddText("txtProductName", modeObj, string.Empty);

        GameObject playerObj = s.Add("PlayerSelect", null);
        PlayerSelect playerSelect = playerObj.AddComponent<PlayerSelect>();
        playerSelect.btnPlayers = new Button[GData.PCB_PLAYER_NUM];
        for (int i = 0; i < GData.PCB_PLAYER_NUM; i++)
        {
            playerSelect.btnPlayers[i] = s.AddButton("btnPlayer" + i, playerObj, "P" + (i + 1));
            playerSelect.btnPlayers[i].gameObject.AddComponent<ButtonBase>();
        }
        playerSelect.txtPayerName = s.AddText("txtPayerName", playerObj, string.Empty);

        GameObject pinsObj = s.Add("Pins", null);
        for (int i = 0; i < GData.PCB_INDEX_NUM; i++)
        {
            // Object names count from 0 and pin names from 1: the object Pin0 holds pcbPinName
            // "PIN1". Every pin gets the same three panels and its own frame child.
            Button btn = s.AddButton("Pin" + i, pinsObj, string.Empty);
            ButtonPcbIndex pin = btn.gameObject.AddComponent<ButtonPcbIndex>();
            pin.pcbPinName = "PIN" + (i + 1);
            pin.pannelMk = pannelMk;
            pin.pannelDm = pannelDm;
            pin.pannelX = pannelX;
            pin.tfPressFrame = s.Add("Pin" + i + "Frame", btn.gameObject).transform;
        }

        // Autocheck is on here and off for the yoke's joystick below; the returned script is
        // dropped, and it stays reachable by the name "TestJoystick".
        s.AddJoystick("TestJoystick", null, true);

        GameObject yokeObj = s.Add("Flightyoke", null);
        Flightyoke yoke = yokeObj.AddComponent<Flightyoke>();
        yoke.txtCorrectDataX = new Text[3];
        yoke.txtCorrectDataY = new Text[3];
        yoke.txtCorrectDataZ = new Text[3];
        for (int i = 0; i < 3; i++)
        {
            yoke.txtCorrectDataX[i] = s.AddText("CorrectX" + i, yokeObj, "0");
            yoke.txtCorrectDataY[i] = s.AddText("CorrectY" + i, yokeObj, "0");
            yoke.txtCorrectDataZ[i] = s.AddText("CorrectZ" + i, yokeObj, "0");
        }
        yoke.txtCorrectDataButton = s.AddButton("btnCorrectData", yokeObj, "Correction data").GetComponentInChildren<Text>();
        yoke.tJoystick = s.AddJoystick("YokeJoystick", yokeObj, false);

        GameObject testObj = s.Add("Test", null);
        Test test = testObj.AddComponent<Test>();
        test.horTxt = s.AddText("TestX", testObj, string.Empty);
        test.verTxt = s.AddText("TestY", testObj, string.Empty);
        return s;
    }

    /// <summary>Awake, Start or Update on every active object, as Unity's player loop runs them.</summary>
    public void Send(string message)
    {
        // Inactive roots are skipped whole, and BroadcastMessage skips inactive descendants, so an
        // object hidden with SetActive(false) gets no Update.
        foreach (GameObject root in roots)
        {
            if (root.activeSelf)
                root.BroadcastMessage(message);
        }
    }

    public void Destroy()
    {
        // Every object in the dictionary gets OnDestroy, active or not, each through SendMessage
        // alone, so none is reached twice; an exception from one stops the rest.
        foreach (GameObject obj in objects.Values)
            obj.SendMessage("OnDestroy");
    }

    /// <summary>
    /// Calls a method of the object's script as a button's OnClick does, and gives back what it
    /// returns and the fields of a ref PcbIndexData. A name that is no object names a class, such as
    /// GData: its static method is called, or its static field read (args index an array).
    /// </summary>
    public string Call(string objectName, string memberName, string[] args)
    {
        object target = null;
        MethodInfo method = null;
        if (objects.ContainsKey(objectName))
        {
            // Only scripts on the named object itself count, not its children's. They are tried in
            // the order added, UI components included, and the first type with a method of that
            // name wins; a name declared more than once in a type makes GetMethod throw
            // AmbiguousMatchException.
            foreach (MonoBehaviour script in objects[objectName].GetComponentsInChildren<MonoBehaviour>())
            {
                if (method == null && script.gameObject == objects[objectName])
                {
                    target = script;
                    method = script.GetType().GetMethod(memberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
            }
        }
        else
        {
            // The name is not an object, so it must be a type in GData's assembly; the true
            // argument makes an unknown name throw TypeLoadException instead of giving null.
            Type type = typeof(GData).Assembly.GetType(objectName, true);
            // A public static field is looked for before a method, so it wins over a method of the
            // same name.
            FieldInfo field = type.GetField(memberName, BindingFlags.Static | BindingFlags.Public);
            if (field != null)
            {
                object value = field.GetValue(null);
                if (args.Length > 0)
                    value = ((Array)value).GetValue(Array.ConvertAll(args, int.Parse));
                return Describe(memberName, value);
            }
            method = type.GetMethod(memberName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }
        if (method == null)
            throw new MissingMethodException(objectName, memberName);

        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        int next = 0;
        // Words fill parameters left to right. Ref and out parameters get a fresh default
        // instance, and BaseEventData a new one, without using a word. A parameter left without a
        // word takes its declared default, and one with no default gets DBNull, which Invoke
        // rejects.
        for (int i = 0; i < parameters.Length; i++)
        {
            Type type = parameters[i].ParameterType;
            if (type.IsByRef)
                values[i] = Activator.CreateInstance(type.GetElementType());
            else if (type == typeof(BaseEventData))
                values[i] = new BaseEventData();
            else if (next < args.Length)
                values[i] = Convert(args[next++], type);
            else
                values[i] = parameters[i].DefaultValue;
        }
        // Static methods run with a null target. An exception from the method arrives wrapped in
        // TargetInvocationException, which Main unwraps. Invoke writes ref results back into
        // values, which the loop below reads.
        object result = method.Invoke(target, values);
        List<string> lines = new List<string>();
        // The return value comes first, on a line of its own, followed by one line for each
        // PcbIndexData argument, named after its parameter.
        if (method.ReturnType != typeof(void))
            lines.Add(Describe(null, result));
        for (int i = 0; i < parameters.Length; i++)
        {
            if (values[i] is PcbIndexData)
                lines.Add(Describe(parameters[i].Name, values[i]));
        }
        return string.Join("\n", lines);
    }

    static string Describe(string name, object value)
    {
        string text = string.Format("{0}", value);
        if (value is PcbIndexData)
        {
            PcbIndexData data = (PcbIndexData)value;
            text = string.Format("devType={0} funType={1} validValue={2} releaseValue={3} keyId={4}",
                data.devType, data.funType, data.validValue, data.releaseValue, data.keyId);
        }
        return name == null ? text : name + ": " + text;
    }

    static object Convert(string arg, Type type)
    {
        if (type == typeof(byte[]))
        {
            // Hex pairs become bytes: "0aff" gives { 0x0A, 0xFF }. An odd length drops the last
            // digit, and a non-hex pair throws FormatException.
            byte[] bytes = new byte[arg.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = byte.Parse(arg.Substring(i * 2, 2), NumberStyles.HexNumber);
            return bytes;
        }
        // Every other type goes through ChangeType with the invariant culture, so "0.5" parses as
        // one half whatever the machine's locale.
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    /// <summary>Every Text and Image under the object: its object's name, text and colour.</summary>
    public string Show(string objectName)
    {
        List<string> lines = new List<string>();
        // The walk is depth-first from the object itself. Newlines in a text are written as \n, so
        // each graphic stays one output line, such as btnShowBoardText: "Show Board" RGBA(1.000,
        // 1.000, 1.000, 1.000).
        foreach (Graphic graphic in objects[objectName].GetComponentsInChildren<Graphic>())
        {
            Text txt = graphic as Text;
            lines.Add(string.Format("{0}: {1}{2}", graphic.gameObject.name,
                txt == null ? "image " : "\"" + txt.text.Replace("\n", "\\n") + "\" ", graphic.color));
        }
        return string.Join("\n", lines);
    }
}

public static class SceneHost
{
    public static void Main()
    {
        Scene scene = Scene.Build();
        // Every active object gets Awake before any gets Start; Update runs only after a command.
        scene.Send("Awake");
        scene.Send("Start");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            if (words[0] == "quit")
                break;
            // The count is reset for every line: one Update per command unless "frame n" changes
            // it, and 0 or a negative count runs none.
            int frames = 1;
            try
            {
                // Output prints before the frames, so it shows the state the command left, not
                // what Update then did. A failing command runs no frames, and a failing frame
                // skips the rest.
                string output = Run(scene, words, ref frames);
                if (!string.IsNullOrEmpty(output))
                    Console.WriteLine(output);
                for (int i = 0; i < frames; i++)
                {
                    scene.Send("Update");
                    Thread.Sleep(16);
                }
            }
            catch (Exception e)
            {
                // This unwraps what Call's Invoke wrapped, so the message names the script's own
                // exception; the loop then goes on with the next line.
                Exception inner = e is TargetInvocationException ? e.InnerException : e;
                Console.WriteLine("error: " + inner.GetType().Name + ": " + inner.Message);
            }
        }
        scene.Destroy();
    }

    static string Run(Scene scene, string[] words, ref int frames)
    {
        string arg = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "show":
                return scene.Show(arg);
            case "axis":
                // axis name value: the value stays set for every later frame until changed, and a
                // missing value throws and is reported as an error.
                Input.SetAxis(arg, float.Parse(words[2], CultureInfo.InvariantCulture));
                return null;
            case "key":
                // key code state: the code is KeyCode's number, such as 330 for JoystickButton0,
                // and any state but "1" releases the key.
                Input.SetKey((KeyCode)int.Parse(arg), words[2] == "1");
                return null;
            case "plug":
                // plug n [offset]: an offset is given to the device before the plug call.
                if (words.Length > 2)
                    XbsDevice.xbs_set_pid_offset(int.Parse(words[2]));
                XbsDevice.xbs_plug(int.Parse(arg));
                return null;
            case "yoke":
                // yoke axis position: x, y and z become 0, 1 and 2, and any other letter gives -1.
                XbsDevice.xbs_move_yoke("xyz".IndexOf(arg[0]), int.Parse(words[2]));
                return null;
            case "frame":
                frames = int.Parse(arg);
                return null;
            default:
                // Any other command is "object member args…". A single unknown word makes the
                // length -1, which throws OverflowException and prints as an error.
                string[] args = new string[words.Length - 2];
                Array.Copy(words, 2, args, 0, args.Length);
                return scene.Call(words[0], arg, args);
        }
    }
}
