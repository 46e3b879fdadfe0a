/*
 * Holds the shared static state and lookup tables that turn raw input values reported by the board
 * into key ids for display and mapping. Each device kind (keyboard with mouse, DirectInput, Xbox)
 * has parallel arrays: a function-type array, a value array and a names array, all read with the
 * same index. The three lookup methods scan those arrays in step and return the first matching
 * index, or -1 when nothing matches, so the result can index the matching names array directly.
 * IsKeyUsed reads pcbIndexData, so it only gives meaningful answers after that array has been
 * filled.
 */
using UnityEngine;
using UnityHID;
using UnityEngine.UI;

public class GData{
    #region 宏定义

    /// <summary>
    /// Sizes the pcbIndexData grid: one player row with sixteen mapping slots; IsKeyUsed loops over
    /// exactly these bounds.
    /// </summary>
    public const int PCB_PLAYER_NUM  = 1;
    public const int PCB_INDEX_NUM   = 16;
    public const int PCB_PIN         = 0xF000;

    #endregion

    /// <summary>
    /// Returns an index into KEYBOARD_VALUES and KEYBOARD_NAMES, or -1. Mouse input (devType 1)
    /// maps to 101..109, which are the mouse entries at the end of KEYBOARD_NAMES.
    /// </summary>
    public static int GetKeyboardIdByValue(byte devType, byte funType, int val)
    {
        int keyId = -1;
        if (devType == 1)
        {
            for (int i = 0; i < MOUSE_FUNC_TYPE.Length; i++)
            {
                if (MOUSE_FUNC_TYPE[i] == funType && val == MOUSE_VALUES[i])
                {
                    // The mouse ids are offset by 101 because the first 101 entries of
                    // KEYBOARD_NAMES are keyboard keys. For example, funType 2 with val 1 matches
                    // MOUSE index 4, giving 105 ("Click-L").
                    keyId = 101 + i;
                    break;
                }
            }
        }
        else if (val > 0)
        {
            // A zero or negative keyboard value is never looked up and yields -1. funType 1 means
            // val is a modifier bit mask rather than a key code.
            if (funType == 1)
            {
                for (int i = 0; i < KEYBOARD_MOD_VALUES.Length; i++)
                {
                    if (KEYBOARD_MOD_VALUES[i] == val)
                    {
                        // Converts a single modifier bit to its USB HID usage code: bit i becomes
                        // 224 + i. For example, 0x04 is at i = 2, so it becomes 226, which matches
                        // KEYBOARD_VALUES index 92 ("Left\nAlt"). Only a value with exactly one
                        // bit set is found in the mask table.
                        val = 224 + i;
                        break;
                    }
                }
            }
            // The first equal entry wins. This matters because 0 and 255 appear several times in
            // the mouse tail of the table.
            for (int i = 0; i < KEYBOARD_VALUES.Length; i++)
            {
                if (val == KEYBOARD_VALUES[i])
                {
                    keyId = i;
                    break;
                }
            }
        }
        return keyId;
    }

    /// <summary>
    /// Reports whether any slot for any player holds this keyId with a positive validValue. A slot
    /// with validValue 0 or less counts as unassigned even if its keyId matches.
    /// </summary>
    public static bool IsKeyUsed(int keyId)
    {
        bool used = false;
        for (int player = 0; player < PCB_PLAYER_NUM; player++)
        {
            for (int index = 0; index < PCB_INDEX_NUM; index++)
            {
                if (pcbIndexData[player, index].keyId == keyId && pcbIndexData[player, index].validValue > 0)
                {
                    used = true;
                    break;
                }
            }
            if (used)
            {
                break;
            }
        }
        return used;
    }

    /// <summary>
    /// Returns an index into DINPUT_NAMES, or -1. Mouse input maps to 48..56, the mouse tail after
    /// the two 24-entry player blocks.
    /// </summary>
    public static int GetDInputIdByValue(int playerId, byte devType, byte funType, int val)
    {
        int inputId = -1;
        if (devType == 1)
        {
            for (int i = 0; i < MOUSE_FUNC_TYPE.Length; i++)
            {
                if (MOUSE_FUNC_TYPE[i] == funType && val == MOUSE_VALUES[i])
                {
                    inputId = 48 + i;
                    break;
                }
            }
        }
        else
        {
            // The scan starts at the player's 24-entry block and runs to the end of
            // DINPUT_FUNC_TYPE, which covers only the two player blocks. For example, player 0
            // with funType 6 and val 4 matches index 16 ("Dpad-D").
            for (int i = playerId * 24; i < DINPUT_FUNC_TYPE.Length; i++)
            {
                if (DINPUT_FUNC_TYPE[i] == funType && val == DINPUT_VALUES[i])
                {
                    inputId = i;
                    break;
                }
            }
        }
        return inputId;
    }

    /// <summary>
    /// Returns an index into XBOX_NAMES, or -1. The lookup uses only funType and val; devType plays
    /// no part in it.
    /// </summary>
    public static int GetXboxIdByValue(int playerId, byte devType, byte funType, int val)
    {
        int xboxId = -1;
        // Function types 0 to 3 are axis directions. Any negative value is normalized to 170 and
        // any other value, including 0, to 255, which are the only two axis values in XBOX_VALUES.
        // For example, funType 1 with val -5 becomes 170 and matches index 16 ("L-up").
        if (funType < 4)
        {
            val = val < 0 ? 170 : 255;
        }
        // Buttons that share a value are told apart by function type. LT and RT both have value
        // 10, with types 4 and 5 respectively.
        for (int i = playerId * 24; i < XBOX_FUNC_TYPE.Length; i++)
        {
            if (XBOX_FUNC_TYPE[i] == funType && val == XBOX_VALUES[i])
            {
                xboxId = i;
                break;
            }
        }
        return xboxId;
    }
    
    #region 键值对照表
    
    // pcb 键盘按键输入值
    public static int[] KEYBOARD_VALUES = new int[]{    
                41, 58, 59, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, 
                53, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 45, 46, 42, 
                73, 74, 75,
                83, 84, 85, 86,
                43, 20, 26, 8, 21, 23, 28, 24, 12, 18, 19, 47, 40,
                76, 77, 78,
                95, 96, 97, 87,
                57, 4, 22, 7, 9, 10, 11, 13, 14, 15, 51, 52, 48, 92, 93, 94,
                225, 29, 27, 6, 25, 5, 17, 16, 54, 55, 56, 229,
                49, 82, 89, 90, 91, 88,
                224, 226, 44, 230, 228,
                80, 81, 79, 98, 99,
                0,
                255,
                0,
                255,
                0,
                0,
                0,
                0,
                255,
            };

    /// <summary>
    /// Display names at the same indices as KEYBOARD_VALUES (110 entries). Entries 0..100 are keys
    /// and 101..109 are the mouse actions, which is why GetKeyboardIdByValue adds 101 to mouse ids.
    /// </summary>
    public static string[] KEYBOARD_NAMES = new string[]{
                "Esc","F1","F2","F3","F4","F5","F6","F7","F8","F9","F10","F11","F12","SysRq","Scroll\nLock","Pause", //16
                "`","1","2","3","4","5","6","7","8","9","0","-","=","Backspace",
                "Insert","Home","Page\nUp",
                "Num\nLock","Keypad\n/","Keypad\n*","Keypad\n-",
                "Tab","Q","W","E","R","T","Y","U","I","O","P","[","Enter",
                "Delete","End","Page\nDown",
                "Keypad\n7","Keypad\n8","Keypad\n9","Keypad\n+",
                "Caps\nLock","A","S","D","F","G","H","J","K","L",";","'","]","Keypad\n4","Keypad\n5","Keypad\n6",
                "Left\nShift","Z","X","C","V","B","N","M",",",".","/","Right\nShift",
                "\\","Up\nArrow","Keypad\n1","Keypad\n2","Keypad\n3","Keypad\nEnter",
                "Left\n Ctrl","Left\nAlt","Space","Right\nAlt","Right\nCtrl",
                "Left\nArrow","Down\nArrow","Right\nArrow","Keypad\n0","Keypad\n.",
                "Move-U",
                "Move-D",
                "Move-L",
                "Move-R",
                "Click-L",
                "Click-R",
                "Click-M",
                "Scroll-U",
                "Scroll-D",
            };
    
    // pcb 键盘修饰键输入值
    public static byte[] KEYBOARD_MOD_VALUES = new byte[]{
        0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80
    };


    // pcb 鼠标按键输入值
    public static byte[] MOUSE_FUNC_TYPE = new byte[]{
                1, 1, 0, 0,
                2, 2, 2,
                3, 3,
            };
    /// <summary>
    /// Read in step with MOUSE_FUNC_TYPE. A mouse input is identified by its (function type, value)
    /// pair, not by the value alone; for example, -1 occurs under types 1, 0 and 3.
    /// </summary>
    public static int[] MOUSE_VALUES = new int[]{
                -1, 1, -1, 1,
                1, 2, 3,
                1, -1,
            };

    /// <summary>
    /// Two 24-entry blocks, one per player, followed by nine mouse entries that are never compared
    /// here; mouse matches use MOUSE_VALUES and only the resulting index falls in that tail.
    /// </summary>
    public static int[] DINPUT_VALUES = new int[]{
                5, 7, 9, 6, 8, 12, 4, 2, 1, 3, 11,
                -1, 1, 0, 255,
                0, 4, 6, 2,
                10,
                0, 255, 0, 255,

                5, 7, 9, 6, 8, 12, 4, 2, 1, 3, 11,
                -1, 1, 0, 255,
                0, 4, 6, 2,
                10,
                0, 255, 0, 255,

                0, 255, 0, 255, 0, 0, 0, 0, 255,
            };

    public static string[] DINPUT_NAMES = new string[]{
                "5", "7", "9", "6", "8", "12", "4", "2", "1", "3", "11",
                "ZR-1", "ZR+1", "Z-1", "Z+1",
                "Dpad-U", "Dpad-D", "Dpad-L", "Dpad-R",
                "10",
                "Apad-U", "Apad-D", "Apad-L", "Apad-R",

                "5", "7", "9", "6", "8", "12", "4", "2", "1", "3", "11",
                "ZR-1", "ZR+1", "Z-1", "Z+1",
                "Dpad-U", "Dpad-D", "Dpad-L", "Dpad-R",
                "10",
                "Apad-U", "Apad-D", "Apad-L", "Apad-R",

                "Move-U",
                "Move-D",
                "Move-L",
                "Move-R",
                "Click-L",
                "Click-R",
                "Click-M",
                "Scroll-U",
                "Scroll-D",
            };

    /// <summary>
    /// Holds only the 48 player entries, so the DirectInput scan never reaches the mouse tail of
    /// DINPUT_VALUES.
    /// </summary>
    public static byte[] DINPUT_FUNC_TYPE = new byte[]{
                7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7,
                5, 5, 2, 2,
                6, 6, 6, 6,
                7,
                1, 1, 0, 0,

                7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7,
                5, 5, 2, 2,
                6, 6, 6, 6,
                7,
                1, 1, 0, 0,
            };

    /// <summary>
    /// Two 24-entry player blocks. Axis directions use 170 and 255, to match the normalization in
    /// GetXboxIdByValue.
    /// </summary>
    public static int[] XBOX_VALUES = new int[]{
                10, 8, 5, 10, 9, 4, 15, 12, 13, 14, 7,
                170, 255, 170, 255,
                6,
                170, 255, 170, 255,
                0, 1, 2, 3,

                10, 8, 5, 10, 9, 4, 15, 12, 13, 14, 7,
                170, 255, 170, 255,
                6,
                170, 255, 170, 255,
                0, 1, 2, 3,
            };

    public static string[] XBOX_NAMES = new string[]{
                "LT", "LB", "BACK", "RT", "RB", "START", "Y", "A", "B", "X", "R3",
                "RD-up", "RD-down", "RD-left", "RD-right",
                "L3",
                "L-up", "L-down", "L-left", "L-right",
                "LD-up", "LD-down", "LD-left", "LD-right",

                "LT", "LB", "BACK", "RT", "RB", "START", "Y", "A", "B", "X", "R3",
                "RD-up", "RD-down", "RD-left", "RD-right",
                "L3",
                "L-up", "L-down", "L-left", "L-right",
                "LD-up", "LD-down", "LD-left", "LD-right",
            };

    /// <summary>
    /// Parallel to XBOX_VALUES. Types 0 to 3 mark axis entries, whose values are rewritten before
    /// comparison.
    /// </summary>
    public static byte[] XBOX_FUNC_TYPE = new byte[]{
                4, 6, 6, 5, 6, 6, 6, 6, 6, 6, 6,
                3, 3, 2, 2,
                6,
                1, 1, 0, 0,
                6, 6, 6, 6,

                4, 6, 6, 5, 6, 6, 6, 6, 6, 6, 6,
                3, 3, 2, 2,
                6,
                1, 1, 0, 0,
                6, 6, 6, 6,
            };
    #endregion

    public static long PcbIndexInitFlag = 0;
    /// <summary>
    /// Mapping slots indexed [player, slot]. IsKeyUsed reads the keyId and validValue of each
    /// element.
    /// </summary>
    public static PcbIndexData[,] pcbIndexData = new PcbIndexData[PCB_PLAYER_NUM, PCB_INDEX_NUM];
    
    /// <summary>
    /// The current-selection fields start at -1, null or false.
    /// </summary>
    [HideInInspector]
    public static int currPlayer = -1;
    [HideInInspector]
    public static int currMode = -1;
    [HideInInspector]
    public static bool bShowBoard = false;
    [HideInInspector]
    public static int currSetPcbIndex = -1;
    [HideInInspector]
    public static Button currPcbButton = null;
    
    #region 产线参数

    /// <summary>
    /// Per-product identifiers kept in parallel arrays. Index n of VID, PID, PRODUCT_NAME,
    /// INTERFACE_NUMBER, USAGE_PAGE and row n of USAGE all describe the same product, so entries
    /// must be added to all of them together.
    /// </summary>
    public static ushort[]  VID = { 0x32BE };
    public static string[]  PRODUCT_NAME = { "TS-RT-JK #" };
    public static ushort[]  PID = { 0x2010 };
    public static int[]     INTERFACE_NUMBER = { 3 };

    public static ushort[]  USAGE_PAGE = { 0xFF00 };
    /// <summary>
    /// Each row lists the HID usages for one product, using the usage page at the same index in
    /// USAGE_PAGE.
    /// </summary>
    public static ushort[,] USAGE     = { { 0x01, 0x02, 0x03 } };

    public static string VERSION = "V1.04.9";
    public static string PROGRAM_NAME = "TS-RJConfigurator";

    #endregion

    #region bootloader 参数

    /// <summary>
    /// HID identifiers for the device when it is in bootloader mode, kept apart from the product
    /// arrays above.
    /// </summary>
    public static  ushort BOOTLOADER_VID             = 0x32BE;
    public static  ushort BOOTLOADER_PID             = 0x0001;
    public static  int    BOOTLOADER_INTERFACE_NUMBER = -1; //(-1 unlimited)
    public static  ushort BOOTLOADER_PAGE            = 0xFF00;
    public static  ushort BOOTLOADER_USAGE           = 0x0010;

    #endregion

    [HideInInspector]
    public static string firmwareVersion = string.Empty;

    [HideInInspector]
    public static int[] pinStates = new int[2];

    [HideInInspector]
    public static int[,] correctData = new int[3,3];

    [HideInInspector]
    public static uint[] rotateValidData = new uint[]{
        0xFF00FF00, 0x00FFFF00, 0x00FF00FF, 0xFF0000FF
    };

    [HideInInspector]
    public static uint[] rotateXYData = new uint[]{
        0x00000011, 0x00001100, 0x00000011, 0x00001100
    };

    [HideInInspector]
    public static bool isCorrectData = false;

    [HideInInspector]
    public static int lastPidOffset = -1;

    [HideInInspector]
    public static bool isReading = false;
}
