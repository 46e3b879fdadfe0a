/*
 * Drives a USB HID device through the native "xbs" library by building small framed command
 * packets, writing them to one of four open handles and, for most commands, reading the reply back
 * into the same buffer. Start initialises the library, starts a message thread and opens three
 * interfaces of the device; Update retries that open while the device is missing, and OnDestroy
 * stops the thread and shuts the library down. Handles 0, 1 and 2 are chosen from each packet's
 * first byte minus HID_DEVICE_ID, so report IDs 32, 33 and 34 map to them. Handle 3 carries the
 * 0x1f packets that send an application file's CRC, length and data chunks. The setters and
 * getters share the byte buffers below, so one command must finish, reply included, before the
 * next is built.
 */
using UnityEngine;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using UnityEngine.UI;

public partial class GApi : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it points at the component whose Start ran most recently and gives
    /// other code static access to these commands.
    /// </summary>
    public static GApi Instance;

    /// <summary>
    /// InitDevice sets its value to the opened PID minus 0x2010, and Start and Update copy that
    /// value into GData.lastPidOffset.
    /// </summary>
    public Dropdown ddPidOffset;

    /// <summary>
    /// Report IDs; subtracting HID_DEVICE_ID from a packet's first byte gives its handle index, so
    /// 32 goes to 0, 33 to 1 and 34 to 2.
    /// </summary>
    const byte HID_DEVICE_ID = 32;
    const byte KEY_SETTING_ID = 33;
    const byte OTHER_SETTING_ID = 34;

    /// <summary>
    /// The message thread and its run flag; OnDestroy clears the flag before it aborts the thread.
    /// </summary>
    Thread msgThread;
    bool bMsgThreadRunning;

    /// <summary>
    /// Native entry points; hid_init has to run before any open, and the read, write and close
    /// calls address a device by the index that was passed to hid_get_device_and_open.
    /// </summary>
    [DllImport("xbs", EntryPoint = "hid_init")]
    public static extern int hid_init();

    [DllImport("xbs", EntryPoint = "hid_exit")]
    public static extern int hid_exit();

    [DllImport("xbs", EntryPoint = "hid_check_device")]
    public static extern int hid_check_device(ushort vid, ushort pid);

    [DllImport("xbs", EntryPoint = "hid_get_device_and_open")]
    public static extern int hid_get_device_and_open(ushort vid, ushort pid, int interfaceNumber, ushort usage, ushort usagePage, int index);

    [DllImport("xbs", EntryPoint = "hid_write_by_index")]
    public static extern int hid_write_by_index(int index, byte[] data, ulong length);

    [DllImport("xbs", EntryPoint = "hid_read_by_index")]
    public static extern int hid_read_by_index(int index, byte[] data, ulong length, int ms);

    [DllImport("xbs", EntryPoint = "hid_close_by_index")]
    public static extern void hid_close_by_index(int index);

    /// <summary>
    /// Request and reply buffer for handles 0, 2 and 3: each command clears and fills it, then
    /// SendCmdAndGetResp reads the reply over it, so reply fields are taken from msgBuf at fixed
    /// offsets afterwards.
    /// </summary>
    byte[] msgBuf = new byte[128];
    /// <summary>
    /// Packet decoded by SetPcbIndexData, which takes devType from byte 5, funType from byte 6 and
    /// the values from byte 7 on.
    /// </summary>
    byte[] msgRead = new byte[128];
    /// <summary>
    /// Request buffer for handle 1 (report 33); SendCmdAndGetResp and SendCmd write this one
    /// instead of msgBuf for that index and never read a reply for it.
    /// </summary>
    byte[] msgWrite = new byte[128];

    /// <summary>
    /// Count of active-value bytes for each devType (row) and funType (column): row 0 is all zeros,
    /// so devType 0 packets carry no value bytes, and rows 1 to 6 carry two. The packet builders
    /// index it unchecked, so devType must be 0..6 and funType 0..7 or the lookup throws
    /// IndexOutOfRangeException.
    /// </summary>
    int[,] activeDataLen = new int[7, 8] {
        {0,0,0,0,0,0,0,0},
        {2,2,2,2,2,2,2,2},      //00
        {2,2,2,2,2,2,2,2},      //01
        {2,2,2,2,2,2,2,2},      //02
        {2,2,2,2,2,2,2,2},      //03
        {2,2,2,2,2,2,2,2},      //04
        {2,2,2,2,2,2,2,2},      //05 motion
    };

    /// <summary>
    /// Same shape for the release-value bytes that follow the active bytes; a packet's length byte
    /// adds both counts.
    /// </summary>
    int[,] releaseDataLen = new int[7, 8]
    {
        {0,0,0,0,0,0,0,0},
        {2,2,2,2,2,2,2,2},      //00
        {2,2,2,2,2,2,2,2},      //01
        {2,2,2,2,2,2,2,2},      //02
        {2,2,2,2,2,2,2,2},      //03
        {2,2,2,2,2,2,2,2},      //04
        {2,2,2,2,2,2,2,2},      //05
    };

    void Start()
    {
        Instance = this;

        // The library is initialised before the thread starts and before InitDevice opens any
        // handle.
        hid_init();

        bMsgThreadRunning = true;
        msgThread = new Thread(new ThreadStart(MsgReadStart));
        msgThread.Start();
        // A background thread does not keep the process running when the application quits.
        msgThread.IsBackground = true;

        // -1 records a failed open; Update sees it and calls InitDevice again on the next frame.
        GData.lastPidOffset = InitDevice(0) ? ddPidOffset.value : -1;
    }

    void OnDestroy()
    {
        if(bMsgThreadRunning)
        {
            // The flag is cleared and the thread aborted before hid_exit, so the thread is stopped
            // before the library shuts down.
            bMsgThreadRunning = false;

            if (msgThread != null)
                msgThread.Abort();
        }

        hid_exit();
    }

    // Opens the device again once it is plugged back in.
    void Update()
    {
        // Runs every frame: while the PID stored in GData.PID[0] is absent or the last open
        // failed, it makes up to three native open attempts per frame until all three interfaces
        // open.
        if (!IsConnect(0) || GData.lastPidOffset < 0)
            GData.lastPidOffset = InitDevice(0) ? ddPidOffset.value : -1;
    }



    /// <summary>
    /// Decodes a key setting from msgRead into pcbData: value bytes are little-endian and each one
    /// is cast to short after its shift. With msgRead[5]=1, msgRead[6]=9 and bytes 7..10 = 34 12 78
    /// 56, column 9 % 8 = 1 gives two active bytes, 0x1234, and release bytes 9..10 give 0x5678;
    /// bytes FF FF give 255 + (short)0xFF00 = -1.
    /// </summary>
    private void SetPcbIndexData(ref PcbIndexData pcbData)
    {
        pcbData.devType = msgRead[5];
        pcbData.funType = msgRead[6];
        pcbData.validValue = 0;
        pcbData.releaseValue = 0;
        // funType % 8 keeps the column inside the table, but devType is used as the row as it
        // arrives, so a byte above 6 throws.
        int validLen = activeDataLen[pcbData.devType, pcbData.funType % 8];
        if (validLen > 0)
        {
            for (int i = 0; i < validLen; ++i)
            {
                // At most four bytes are assembled, whatever the table says.
                if (i >= 4) break;
                pcbData.validValue += (short)(msgRead[7 + i] << (i * 8));
            }
        }

        int releaseLen = releaseDataLen[pcbData.devType, pcbData.funType % 8];
        if (releaseLen > 0)
        {
            for (int i = 0; i < releaseLen; ++i)
            {
                if (i >= 4) break;
                // Release bytes start directly after the active bytes, at 7 + validLen.
                pcbData.releaseValue += (short)(msgRead[7 + validLen + i] << (i * 8));
            }
        }
    }

    /// <summary>
    /// Adds len bytes from offset, keeps the low byte and returns its two's complement, so the
    /// covered bytes plus the result sum to 0 modulo 256. For OnSetMouseXY with pointerDirect 3,
    /// bytes 2..6 are 01 02 00 03 00, the sum is 6 and the result 0xFA. Callers include the
    /// still-zero checksum slot in the range, which leaves the sum unchanged, and a 128-byte buffer
    /// cannot overflow the ushort (128 × 255 = 32640).
    /// </summary>
    private byte get_checksum(byte[] buf, int offset, int len)
    {
        ushort sum = 0;
        for(int i = offset; i < offset + len; ++i)
            sum += buf[i];
        sum &= 0xff;
        sum = (ushort)(~sum + 1);
        return (byte)(sum & 0xff);
    }

    /// <summary>
    /// 16-bit variant: the two's complement of the full sum, so a sum of 0x0102 gives 0xFEFE.
    /// </summary>
    private ushort get_checksum16(byte[] buf, int offset, int len)
    {
        ushort sum = 0;
        for (int i = offset; i < offset + len; ++i)
            sum += buf[i];
        sum &= 0xffff;
        sum = (ushort)(~sum + 1);
        return (ushort)(sum & 0xffff);
    }

    //return recv bytes num
    private int SendCmdAndGetResp(int index, ulong len, bool bWaitRead = true)
    {
        // Handle 1 writes msgWrite, every other handle writes msgBuf, and a failed write returns
        // -1 before any read.
        int recvLen = 0;
        if (index == 1)
        {
            recvLen = hid_write_by_index(index, msgWrite, len);
        }
        else
        {
            recvLen = hid_write_by_index(index, msgBuf, len);
        }
        if (recvLen < 0) return -1;
        recvLen = 0;
        // A reply is read into msgBuf, with a 1500 ms timeout, only when bWaitRead is set and the
        // handle is not 1; otherwise the result is 0. This is why callers that skip the read test
        // for >= 0 and callers that wait test for > 0.
        if(bWaitRead && index != 1)
        {
            recvLen = hid_read_by_index(index, msgBuf, 128, 1500);
        }
        return recvLen;
    }

    /// <summary>
    /// Write-only counterpart used for firmware chunks, so the reply can be collected later with
    /// GetResp; it returns the native write result, or -1 when that is negative.
    /// </summary>
    private int SendCmd(int index, ulong len)
    {
        int recvLen = 0;
        if (index == 1)
        {
            recvLen = hid_write_by_index(index, msgWrite, len);
        }
        else
        {
            recvLen = hid_write_by_index(index, msgBuf, len);
        }
        if (recvLen < 0) return -1;
        return recvLen;
    }

    /// <summary>
    /// Reads one reply into msgBuf with a 500 ms timeout; handle 1 is never read and gives 0.
    /// </summary>
    private int GetResp(int index)
    {
        int recvLen = 0;
        if (index != 1)
        {
            recvLen = hid_read_by_index(index, msgBuf, 128, 500);
        }
        return recvLen;
    }

    public int SendHandshakeCmd(int hidIdx)
    {
        System.Array.Clear(msgBuf, 0, 128);
        // The report ID is 32 plus hidIdx, so it matches the handle the packet is written to; 31
        // bytes of 0xff follow, 32 bytes in all.
        msgBuf[0] = (byte)(HID_DEVICE_ID + hidIdx);
        for(int i = 0; i < 31; ++i)
        {
            msgBuf[1 + i] = 0xff;
        }

        return SendCmdAndGetResp(hidIdx, 32);
    }

    /// <summary>
    /// Opens three interfaces of the device with GData.VID[mode], one for each usage
    /// GData.USAGE[mode, i], into handles 0, 1 and 2. Every open has to report a PID from 0x2010 to
    /// 0x201F. Each accepted PID is stored in GData.PID[mode] and its offset is shown in the
    /// dropdown, so 0x2013 gives 3.
    /// </summary>
    public bool InitDevice(int mode)
    {
        bool bOpened = false;
        for (int i = 0; i < 3; ++i)
        {
            int pid = hid_get_device_and_open(GData.VID[mode], 0, GData.INTERFACE_NUMBER[mode], GData.USAGE[mode, i], GData.USAGE_PAGE[mode], i);
            if (pid >= 0x2010 && pid < 0x2020)
            {
                GData.PID[mode] = (ushort)(pid & 0xffff);
                ddPidOffset.value = pid - 0x2010;
                bOpened = true;
            } else
            {
                // The first open outside that range ends the loop and the method returns false;
                // handles opened earlier in the loop stay open.
                bOpened = false;
                break;
            }
        }

        return bOpened;
    }

    /// <summary>
    /// Closes handles 0 to 3, the three device interfaces and the bootloader handle.
    /// </summary>
    public void UnInitDevice()
    {
        for(int i = 0; i < 4; ++i)
        {
            hid_close_by_index(i);
        }
    }

    /// <summary>
    /// Opens the bootloader interface into handle 3, the index every 0x1f packet is written to; any
    /// positive return counts as opened.
    /// </summary>
    public bool OpenBootloaderCommute()
    {
        bool bOpened = false;
        int pid = hid_get_device_and_open(GData.BOOTLOADER_VID, GData.BOOTLOADER_PID, GData.BOOTLOADER_INTERFACE_NUMBER, GData.BOOTLOADER_USAGE, GData.BOOTLOADER_PAGE, 3);
        if (pid > 0)
        {
            bOpened = true;
        }

        return bOpened;
    }

    /// <summary>
    /// Closes only handle 3 and leaves handles 0 to 2 open.
    /// </summary>
    public void CloseBootloaderCommute()
    {
        hid_close_by_index(3);
    }

    public bool IsConnect(int mode)
    {
        // A return of 0 means the VID/PID pair stored in GData is present; any other value reads
        // as disconnected.
        if (hid_check_device(GData.VID[mode], GData.PID[mode]) == 0)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Mouse commands go to report 32 with byte 4 = 0; byte 3 counts the bytes from index 4 up to
    /// the checksum, here 2 (the zero and the direction).
    /// </summary>
    public bool OnSetMouseXY(byte pointerDirect)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x01;               //命令ID
        msgBuf[3] = 0x02;               //数据段长度
        msgBuf[4] = 0;
        msgBuf[5] = pointerDirect;
        msgBuf[6] = get_checksum(msgBuf, 2, 5);       //校验和
        msgBuf[7] = 0xda;               //包尾

        if(SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 8) > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same frame as OnSetMouseXY with command 0x02 and the wheel byte.
    /// </summary>
    public bool OnSetMouseWheel(byte wheel)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x02;               //命令ID
        msgBuf[3] = 0x02;               //数据段长度
        msgBuf[4] = 0;
        msgBuf[5] = wheel;
        msgBuf[6] = get_checksum(msgBuf, 2, 5);       //校验和
        msgBuf[7] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 8) > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The DPI is sent as four little-endian bytes, so 1600 (0x640) becomes 40 06 00 00 and the
    /// length byte is 5.
    /// </summary>
    public bool OnSetMouseDPI(int dpi)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x03;               //命令ID
        msgBuf[3] = 0x05;               //数据段长度
        msgBuf[4] = 0;
        msgBuf[5] = (byte)(dpi & 0xff);
        msgBuf[6] = (byte)((dpi >> 8) & 0xff);
        msgBuf[7] = (byte)((dpi >> 16) & 0xff);
        msgBuf[8] = (byte)((dpi >> 24) & 0xff);
        msgBuf[9] = get_checksum(msgBuf, 2, 8);       //校验和
        msgBuf[10] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 11) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetMouseKey(ushort btnValue, byte pcbIndex)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x04;               //命令ID
        msgBuf[3] = 0x04;               //数据段长度
        msgBuf[4] = 0;
        // The button value is sent big-endian, unlike the DPI: 0x0102 goes out as 01 02, followed
        // by pcbIndex.
        msgBuf[5] = (byte)((btnValue >> 8) & 0xff);
        msgBuf[6] = (byte)(btnValue & 0xff);
        msgBuf[7] = (byte)(pcbIndex & 0xff);
        msgBuf[8] = get_checksum(msgBuf, 2, 7);       //校验和
        msgBuf[9] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 10) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetMousePollingRate(ushort pollingRate)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x05;               //命令ID
        msgBuf[3] = 0x03;               //数据段长度
        msgBuf[4] = 0;
        // Big-endian as well: 1000 (0x03E8) goes out as 03 E8.
        msgBuf[5] = (byte)((pollingRate >> 8) & 0xff);
        msgBuf[6] = (byte)(pollingRate & 0xff);
        msgBuf[7] = get_checksum(msgBuf, 2, 6);       //校验和
        msgBuf[8] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 9) > 0)
        {
            return true;
        }

        return false;
    }

    public int OnGetMouseSettings()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x10;               //命令ID
        msgBuf[3] = 0x01;               //数据段长度
        msgBuf[4] = 0;
        msgBuf[5] = get_checksum(msgBuf, 2, 4);       //校验和
        msgBuf[6] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 7) > 0)
        {
            // Builds a 16-bit value from reply byte 5 (low) and byte 9 (high), so 0x03 and 0x01
            // give 0x0103; 0xffff is returned when no reply arrived.
            return msgBuf[5] + (msgBuf[9] << 8);
        }

        return 0xffff;
    }

    public bool OnSetKeyboardValue(byte keycodeType, byte keycode, byte pcbIndex)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x01;               //命令ID
        msgBuf[3] = 0x04;               //数据段长度
        // Keyboard commands also use report 32, with byte 4 = 1; this byte separates command IDs
        // 0x01 and 0x02 from the mouse commands of the same number.
        msgBuf[4] = 0x01;
        msgBuf[5] = keycodeType;                
        msgBuf[6] = keycode;            
        msgBuf[7] = pcbIndex;           
        msgBuf[8] = get_checksum(msgBuf, 2, 7);       //校验和
        msgBuf[9] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 10) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetKeyboardMacro(byte macroIndex ,byte keycodeType, byte keycode, ushort intervals, byte pcbIndex)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x02;               //命令ID
        msgBuf[3] = 0x07;               //数据段长度
        msgBuf[4] = 0x01;
        msgBuf[5] = macroIndex;
        msgBuf[6] = keycodeType;
        msgBuf[7] = keycode;
        // Interval word: bit 14 when intervals is 0, bit 15 otherwise, plus the low 14 bits of
        // intervals, sent big-endian; 20 gives 0x8014, sent as 80 14, and bits above 0x3fff are
        // dropped.
        int timeType = intervals == 0 ? 0x4000 : 0x8000;
        timeType += intervals & 0x3fff;
        msgBuf[8] = (byte)((timeType >> 8) & 0xff);
        msgBuf[9] = (byte)(timeType & 0xff);

        msgBuf[10] = pcbIndex;
        msgBuf[11] = get_checksum(msgBuf, 2, 10);       //校验和
        msgBuf[12] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 13) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetGameDirect(byte gameDirect)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x01;               //命令ID
        msgBuf[3] = 0x02;               //数据段长度
        // Game-control commands use report 32 with byte 4 = 2.
        msgBuf[4] = 0x02;
        msgBuf[5] = gameDirect;
        msgBuf[6] = get_checksum(msgBuf, 2, 5);       //校验和
        msgBuf[7] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 8) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetGameSens(ushort gameSens)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x02;               //命令ID
        msgBuf[3] = 0x03;               //数据段长度
        msgBuf[4] = 0x02;
        // The sensitivity is sent big-endian in bytes 5 and 6.
        msgBuf[5] = (byte)((gameSens >> 8) & 0xff);
        msgBuf[6] = (byte)(gameSens & 0xff);
        msgBuf[7] = get_checksum(msgBuf, 2, 6);       //校验和
        msgBuf[8] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 9) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetDpad(byte gameDpadState)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x03;               //命令ID
        msgBuf[3] = 0x02;               //数据段长度
        msgBuf[4] = 0x02;
        msgBuf[5] = gameDpadState;
        msgBuf[6] = get_checksum(msgBuf, 2, 5);       //校验和
        msgBuf[7] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 8) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetGameClick(ushort gameClick)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = HID_DEVICE_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x04;               //命令ID
        msgBuf[3] = 0x03;               //数据段长度
        msgBuf[4] = 0x02;
        // The click value is sent big-endian in bytes 5 and 6.
        msgBuf[5] = (byte)((gameClick >> 8) & 0xff);
        msgBuf[6] = (byte)(gameClick & 0xff);
        msgBuf[7] = get_checksum(msgBuf, 2, 6);       //校验和
        msgBuf[8] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 9) > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds a key setting for handle 1 in msgWrite. With devType 1, funType 0, activeValue
    /// 0x1234, releaseValue 0x56 and pcbIndex 5, bytes 4.. are 01 00 34 12 56 00 05, the length
    /// byte is 7, the checksum lands at index 11 and the tail at 12, for 13 bytes in all.
    /// </summary>
    public bool OnSetKeyFunction(byte devType, byte funType, int activeValue, int releaseValue, byte pcbIndex, byte usageId)
    {
        System.Array.Clear(msgWrite, 0, 128);
        msgWrite[0] = KEY_SETTING_ID;
        msgWrite[1] = 0xce;               //函数索引
        msgWrite[2] = 0x01;               //命令ID
        msgWrite[3] = (byte)(3 + activeDataLen[devType, funType] + releaseDataLen[devType, funType] );               //数据段长度
        msgWrite[4] = devType;
        int pos = 6;
        // devType 4 sends usageId in place of funType, but funType still picks the table lengths.
        msgWrite[5] = devType == 4 ? usageId : funType;
        for(int i = 0; i < activeDataLen[devType, funType]; ++i)
        {
            msgWrite[pos + i] = (byte)((activeValue >> (i * 8)) & 0xFF);
        }
        // pos moves past the active bytes so the release bytes follow them with no gap.
        pos += activeDataLen[devType, funType];
        if(releaseDataLen[devType, funType] > 0)
        {
            for (int i = 0; i < releaseDataLen[devType, funType]; ++i)
            {
                msgWrite[pos + i] = (byte)((releaseValue >> (i * 8)) & 0xFF);
            }
            pos += releaseDataLen[devType, funType];
        }
        msgWrite[pos] = pcbIndex;
        pos++;
        // pos - 1 bytes from index 2 reach up to the checksum slot itself, which is still zero.
        msgWrite[pos] = get_checksum(msgWrite, 2, pos - 1);       //校验和
        msgWrite[pos + 1] = 0xda;               //包尾

        // Sent on handle 1 without waiting, so true only means the write went through.
        if (SendCmdAndGetResp(msgWrite[0] - HID_DEVICE_ID, (ulong)(pos + 2), false) >= 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetKeyMacroFunction(byte keyMacro, byte devType, byte funType, int activeValue, int releaseValue, byte pcbIndex, byte usageId
        , byte timeType, ushort intervals)
    {
        System.Array.Clear(msgWrite, 0, 128);
        msgWrite[0] = KEY_SETTING_ID;
        msgWrite[1] = 0xce;               //函数索引
        msgWrite[2] = 0x02;               //命令ID
        msgWrite[3] = (byte)(6 + activeDataLen[devType, funType] + releaseDataLen[devType, funType]);               //数据段长度
        // Any nonzero keyMacro is sent as 0xff.
        msgWrite[4] = (byte)(keyMacro == 0 ? 0 : 0xff);
        // devType here, and pcbIndex below, are sent plus one, unlike in OnSetKeyFunction.
        msgWrite[5] = (byte)(devType + 1);
        int pos = 7;
        // Here devType 3 is the case that sends usageId.
        msgWrite[6] = devType == 3 ? usageId : funType;
        for (int i = 0; i < activeDataLen[devType, funType]; ++i)
        {
            msgWrite[pos + i] = (byte)((activeValue >> (i * 8)) & 0xFF);
        }
        pos += activeDataLen[devType, funType];

        for (int i = 0; i < releaseDataLen[devType, funType]; ++i)
        {
            msgWrite[pos + i] = (byte)((releaseValue >> (i * 8)) & 0xFF);
        }
        pos += releaseDataLen[devType, funType];

        // Same interval word as OnSetKeyboardMacro, but the 0x4000 or 0x8000 bit comes from
        // timeType; timeType 1 with intervals 100 gives 0x8064, sent as 80 64.
        int timeTmp = timeType == 0 ? 0x4000 : 0x8000;
        timeTmp |= (intervals & 0x3fff);
        msgWrite[pos++] = (byte)((timeTmp >> 8) & 0xff);
        msgWrite[pos++] = (byte)(timeTmp & 0xff);

        msgWrite[pos++] = (byte)(pcbIndex + 1);
        msgWrite[pos] = get_checksum(msgWrite, 2, pos - 1);       //校验和
        msgWrite[pos + 1] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgWrite[0] - HID_DEVICE_ID, (ulong)(pos + 2), false) >= 0)
        {
            return true;
        }

        return false;
    }

    public bool OnGetKeyFunction(byte pcbIndex, ref PcbIndexData pcbData)
    {
        System.Array.Clear(msgWrite, 0, 128);
        msgWrite[0] = KEY_SETTING_ID;
        msgWrite[1] = 0xce;               //函数索引
        msgWrite[2] = 0x03;               //命令ID
        msgWrite[3] = 0x01;               //数据段长度
        // Asks for the setting of pcbIndex, sent plus one, on handle 1.
        msgWrite[4] = (byte)(pcbIndex + 1);
        msgWrite[5] = get_checksum(msgWrite, 2, 4);       //校验和
        msgWrite[6] = 0xda;               //包尾

        // No reply is read and pcbData is left unchanged; true only means the write succeeded.
        if (SendCmdAndGetResp(msgWrite[0] - HID_DEVICE_ID, 7, false) >= 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetBootloader()
    {
        System.Array.Clear(msgBuf, 0, 128);
        // Other-setting commands use report 34, which maps to handle 2.
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0xbb;               //命令ID
        msgBuf[3] = 0x01;               //数据段长度
        msgBuf[4] = 0;
        msgBuf[5] = get_checksum(msgBuf, 2, 4);       //校验和
        msgBuf[6] = 0xda;               //包尾

        // No reply is read, so true only reports a successful write.
        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 7, false) >= 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSearchFirmware()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x01;               //命令ID
        msgBuf[3] = 0x01;               //数据段length
        msgBuf[4] = 0;
        msgBuf[5] = get_checksum(msgBuf, 2, 4);       //校验和
        msgBuf[6] = 0xda;               //包尾

        int recvLen = SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 7);
        if (recvLen > 0)
        {
            Debug.Log(string.Format("recv firmware:0x{0:X2} 0x{1:X2} 0x{2:X2} 0x{3:X2} 0x{4:X2} 0x{5:X2} 0x{6:X2} 0x{7:X2}",
                msgBuf[0], msgBuf[1], msgBuf[2], msgBuf[3], msgBuf[4], msgBuf[5], msgBuf[6], msgBuf[7]));
            // The reply holds the version with the major number at byte 7 and the minor at byte 6,
            // so bytes 6 = 2 and 7 = 1 give "V1.2".
            GData.firmwareVersion = string.Format("V{0:d}.{1:d}", msgBuf[7], msgBuf[6]);
            return true;
        }

        return false;
    }

    public bool OnSetDevName(string name, byte index)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x02;               //命令ID
        // Each character is cast to a byte, so only its low 8 bits are sent, and with the 128-byte
        // buffer the name fits only up to 120 characters.
        int len = name.Length;
        // The length byte counts the zero, the flag and the name: "AB" gives 4, the checksum at
        // index 8, the tail at 9 and 10 bytes sent.
        msgBuf[3] = (byte)(2 + len);               //数据段length
        msgBuf[4] = 0;
        // Any nonzero index is sent as 0xff.
        msgBuf[5] = (byte)(index == 0 ? 0 : 0xff);
        for(int i = 0; i < len; ++i)
        {
            msgBuf[6 + i] = (byte)name[i];
        }
        msgBuf[6 + len] = get_checksum(msgBuf, 2, 5 + len);       //校验和
        msgBuf[6 + len + 1] = 0xda;               //包尾

        if(SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, (ulong)(6 + len + 2)) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetDevSerials(string name, byte index)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x03;               //命令ID
        // Same frame as OnSetDevName with command 0x03.
        int len = name.Length;
        msgBuf[3] = (byte)(2 + len);               //数据段length
        msgBuf[4] = 0;
        msgBuf[5] = (byte)(index == 0 ? 0 : 0xff);
        for (int i = 0; i < len; ++i)
        {
            msgBuf[6 + i] = (byte)name[i];
        }
        msgBuf[6 + len] = get_checksum(msgBuf, 2, 5 + len);       //校验和
        msgBuf[6 + len + 1] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, (ulong)(6 + len + 2)) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetPlayerId(byte id)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x04;               //命令ID
        msgBuf[3] = 0x02;               //数据段length
        msgBuf[4] = 0;
        msgBuf[5] = id;
        msgBuf[6] = get_checksum(msgBuf, 2, 5);       //校验和
        msgBuf[7] = 0xda;               //包尾

        // No reply is read; true only means the write succeeded.
        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 8, false) >= 0)
        {
            return true;
        }

        return false;
    }

    public bool OnGetDevConfigInfo()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0xa0;               //命令ID
        msgBuf[3] = 0x01;               //数据段length
        // Byte 4 = 1 marks this group of report-34 commands (0xa0, 0xa1, 0xa3 and the
        // rotate-device commands).
        msgBuf[4] = 1;
        msgBuf[5] = get_checksum(msgBuf, 2, 4);       //校验和
        msgBuf[6] = 0xda;               //包尾

        if(SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 7) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSaveDevConfigInfo(byte slot)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0xa1;               //命令ID
        msgBuf[3] = 0x02;               //数据段length
        msgBuf[4] = 1;
        // The slot byte is sent unchanged, with no range check.
        msgBuf[5] = slot;
        msgBuf[6] = get_checksum(msgBuf, 2, 5);       //校验和
        msgBuf[7] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 8) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnResetFactory()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0xa3;               //命令ID
        msgBuf[3] = 0x01;               //数据段length
        msgBuf[4] = 1;
        msgBuf[5] = get_checksum(msgBuf, 2, 4);       //校验和
        msgBuf[6] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 7) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetRotateDeviceFunction(byte devType, byte funType, int activeValue, int releaseValue, byte motionIdx, byte usageId)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x01;               //命令ID
        // The length byte counts byte 4, devType, the function or usage byte, the value bytes and
        // motionIdx: 4 + 2 + 2 = 8 for devType 1 to 6.
        msgBuf[3] = (byte)(4 + activeDataLen[devType, funType] + releaseDataLen[devType, funType]);               //数据段length
        msgBuf[4] = 1;
        msgBuf[5] = devType;
        int pos = 7;
        // devType 4 sends usageId in place of funType.
        msgBuf[6] = devType == 4 ? usageId : funType;
        for (int i = 0; i < activeDataLen[devType, funType]; ++i)
        {
            msgBuf[pos + i] = (byte)((activeValue >> (i * 8)) & 0xFF);
        }
        pos += activeDataLen[devType, funType];

        if(releaseDataLen[devType, funType] > 0)
        {
            for (int i = 0; i < releaseDataLen[devType, funType]; ++i)
            {
                msgBuf[pos + i] = (byte)((releaseValue >> (i * 8)) & 0xFF);
            }
            pos += releaseDataLen[devType, funType];
        }

        msgBuf[pos] = motionIdx;
        pos++;
        msgBuf[pos] = get_checksum(msgBuf, 2, pos - 1);       //校验和
        msgBuf[pos + 1] = 0xda;               //包尾

        // Sent on handle 2 with a wait, so success here means a reply came back.
        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, (ulong)(pos + 2)) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnGetRotateDeviceFunction(byte motionIdx, ref PcbIndexData pcbData)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x02;               //命令ID
        msgBuf[3] = 0x02;               //数据段length
        msgBuf[4] = 1;
        // The index is sent plus one.
        msgBuf[5] = (byte)(motionIdx + 1);
        msgBuf[6] = get_checksum(msgBuf, 2, 5);       //校验和
        msgBuf[7] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 8) > 0)
        {
            // The reply layout is one byte later than in SetPcbIndexData: devType at 6, funType at
            // 7 and values from 8, little-endian; bytes 8..9 = 34 12 give 0x1234.
            pcbData.devType = msgBuf[6];
            pcbData.funType = msgBuf[7];
            pcbData.validValue = 0;
            pcbData.releaseValue = 0;
            // funType % 8 bounds the column, while devType above 6 throws.
            int validLen = activeDataLen[pcbData.devType, pcbData.funType % 8];
            if (validLen > 0)
            {
                for (int i = 0; i < validLen; ++i)
                {
                    if (i >= 4) break;
                    pcbData.validValue += (short)(msgBuf[8 + i] << (i * 8));
                }
            }

            int releaseLen = releaseDataLen[pcbData.devType, pcbData.funType % 8];
            if (releaseLen > 0)
            {
                for (int i = 0; i < releaseLen; ++i)
                {
                    if (i >= 4) break;
                    // Release bytes follow the active bytes, starting at 8 + validLen.
                    pcbData.releaseValue += (short)(msgBuf[8 + validLen + i] << (i * 8));
                }
            }
            return true;
        }

        return false;
    }

    public int OnGetRotateDeviceAngleMode()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x04;               //命令ID
        msgBuf[3] = 0x01;               //数据段length
        msgBuf[4] = 1;
        msgBuf[5] = get_checksum(msgBuf, 2, 5);       //校验和
        msgBuf[6] = 0xda;               //包尾

        // Logs the first nine request bytes before sending.
        Debug.Log("rotate dev msg send:" + 
            string.Format("0x{0:x2} 0x{1:x2} 0x{2:x2} 0x{3:x2} 0x{4:x2} 0x{5:x2} 0x{6:x2} 0x{7:x2}  0x{8:x2}", msgBuf[0], msgBuf[1], msgBuf[2], 
            msgBuf[3], msgBuf[4], msgBuf[5], msgBuf[6], msgBuf[7], msgBuf[8]));
        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 7) > 0)
        {
            Debug.Log("rotate dev msg recv:" +
                string.Format("pin{0:d} | 0x{1:x2} 0x{2:x2} 0x{3:x2} 0x{4:x2} 0x{5:x2} 0x{6:x2} 0x{7:x2} 0x{8:x2} 0x{9:x2} 0x{10:x2} 0x{11:x2} 0x{12:x2} 0x{13:x2} 0x{14:x2}", 
                msgBuf[0], msgBuf[0], msgBuf[1], msgBuf[2], msgBuf[3], msgBuf[4], msgBuf[5], msgBuf[6], msgBuf[7], msgBuf[8], msgBuf[9], msgBuf[10], msgBuf[11], msgBuf[12], msgBuf[13]));
            // The mode is reply byte 6; 0 is returned on failure, the same value as a reply of 0.
            return msgBuf[6];
        }

        return 0;
    }

    public int OnGetRotateDeviceHIDMode()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x06;               //命令ID
        msgBuf[3] = 0x02;               //数据段length
        msgBuf[4] = 1;
        msgBuf[5] = 0;
        // The range 2..7 includes the zero checksum and tail slots, which add nothing to the sum.
        msgBuf[6] = get_checksum(msgBuf, 2, 6);       //校验和
        msgBuf[7] = 0xda;               //包尾

        Debug.Log("rotate dev msg send:" +
            string.Format("0x{0:x2} 0x{1:x2} 0x{2:x2} 0x{3:x2} 0x{4:x2} 0x{5:x2} 0x{6:x2} 0x{7:x2}  0x{8:x2}", msgBuf[0], msgBuf[1], msgBuf[2],
            msgBuf[3], msgBuf[4], msgBuf[5], msgBuf[6], msgBuf[7], msgBuf[8]));
        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 8) > 0)
        {
            Debug.Log("rotate dev msg recv:" +
                string.Format("pin{0:d} | 0x{1:x2} 0x{2:x2} 0x{3:x2} 0x{4:x2} 0x{5:x2} 0x{6:x2} 0x{7:x2} 0x{8:x2} 0x{9:x2} 0x{10:x2} 0x{11:x2} 0x{12:x2} 0x{13:x2} 0x{14:x2}",
                msgBuf[0], msgBuf[0], msgBuf[1], msgBuf[2], msgBuf[3], msgBuf[4], msgBuf[5], msgBuf[6], msgBuf[7], msgBuf[8], msgBuf[9], msgBuf[10], msgBuf[11], msgBuf[12], msgBuf[13]));
            // Reply byte 6, or 0 when no reply arrived.
            return msgBuf[6];
        }

        return 0;
    }

    public bool OnBeginCorrectData()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x55;               //命令ID
        msgBuf[3] = 0x01;               //数据段length
        // Byte 4 = 3 marks the group of commands 0x55, 0x56 and 0x57, each of which waits for a
        // reply.
        msgBuf[4] = 3;
        msgBuf[5] = get_checksum(msgBuf, 2, 4);       //校验和
        msgBuf[6] = 0xda;               //包尾

        if(SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 7) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnEndCorrectData()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x56;               //命令ID
        msgBuf[3] = 0x01;               //数据段length
        msgBuf[4] = 3;
        msgBuf[5] = get_checksum(msgBuf, 2, 4);       //校验和
        msgBuf[6] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 7) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSetLightColor(byte color)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = OTHER_SETTING_ID;
        msgBuf[1] = 0xce;               //函数索引
        msgBuf[2] = 0x57;               //命令ID
        msgBuf[3] = 0x02;               //数据段length
        msgBuf[4] = 3;
        // The colour byte is sent unchanged.
        msgBuf[5] = color;
        msgBuf[6] = get_checksum(msgBuf, 2, 5);       //校验和
        msgBuf[7] = 0xda;               //包尾

        if (SendCmdAndGetResp(msgBuf[0] - HID_DEVICE_ID, 8) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnEnterBootloader()
    {
        System.Array.Clear(msgBuf, 0, 128);
        // 0x1f packets on handle 3 have no length byte: ID, 0xce, the command, a checksum over the
        // command byte alone, and the tail. For 0xbe the checksum is 0x100 - 0xbe = 0x42.
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xbe;
        msgBuf[3] = get_checksum(msgBuf, 2, 1);
        msgBuf[4] = 0xda;

        if (SendCmdAndGetResp(3, 5) > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same five-byte frame with command 0xcb; true means a reply arrived within 1500 ms.
    /// </summary>
    public bool OnGetAppStatus()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xcb;
        msgBuf[3] = get_checksum(msgBuf, 2, 1);
        msgBuf[4] = 0xda;

        if (SendCmdAndGetResp(3, 5) > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Five-byte frame with command 0xc1.
    /// </summary>
    public bool OnGetAppVersion()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xc1;
        msgBuf[3] = get_checksum(msgBuf, 2, 1);
        msgBuf[4] = 0xda;

        if (SendCmdAndGetResp(3, 5) > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Five-byte frame with command 0xc2.
    /// </summary>
    public bool OnGetBootloaderVersion()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xc2;
        msgBuf[3] = get_checksum(msgBuf, 2, 1);
        msgBuf[4] = 0xda;

        if (SendCmdAndGetResp(3, 5) > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Five-byte frame with command 0xc3.
    /// </summary>
    public bool OnCheckApp()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xc3;
        msgBuf[3] = get_checksum(msgBuf, 2, 1);
        msgBuf[4] = 0xda;

        if (SendCmdAndGetResp(3, 5) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnUpdateAppInfo(int crc, int appId, int appVer, int appLen, int lowestVer)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xc4;
        // The fields after this length byte are little-endian: a 4-byte CRC, 2-byte app ID, 2-byte
        // version, 4-byte length and 2-byte lowest version, 14 bytes in all.
        msgBuf[3] = 0x0e;
        msgBuf[4] = (byte)(crc & 0xff);
        msgBuf[5] = (byte)((crc >> 8) & 0xff);
        msgBuf[6] = (byte)((crc >> 16) & 0xff);
        msgBuf[7] = (byte)((crc >> 24) & 0xff);
        msgBuf[8] = (byte)(appId & 0xff);
        msgBuf[9] = (byte)((appId >> 8) & 0xff);
        msgBuf[10] = (byte)(appVer & 0xff);
        msgBuf[11] = (byte)((appVer >> 8) & 0xff);
        msgBuf[12] = (byte)(appLen & 0xff);
        msgBuf[13] = (byte)((appLen >> 8) & 0xff);
        msgBuf[14] = (byte)((appLen >> 16) & 0xff);
        msgBuf[15] = (byte)((appLen >> 24) & 0xff);
        msgBuf[16] = (byte)(lowestVer & 0xff);
        msgBuf[17] = (byte)((lowestVer >> 8) & 0xff);
        // The checksum covers indices 2..17, the command, the length byte and all fields; the tail
        // at 19 gives 20 bytes.
        msgBuf[18] = get_checksum(msgBuf, 2, 16);
        msgBuf[19] = 0xda;

        if (SendCmdAndGetResp(3, 20) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnGetDevMetaData(byte metaOffset, byte metaLen)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xc7;
        // Two data bytes follow, the offset and the length, each one byte wide.
        msgBuf[3] = 0x02;
        msgBuf[4] = metaOffset;
        msgBuf[5] = metaLen;
        msgBuf[6] = get_checksum(msgBuf, 2, 4);
        msgBuf[7] = 0xda;

        if (SendCmdAndGetResp(3, 8) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnUpdateEncryptData(string encrypt)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xc8;
        // The data field is fixed at 32 bytes; a shorter string leaves zeros from the Clear, and a
        // longer one would reach past index 35 into the checksum and tail slots.
        msgBuf[3] = 32;
        var charsArray = encrypt.ToCharArray();
        for(int i = 0; i < charsArray.Length; ++i)
        {
            msgBuf[4 + i] = (byte)charsArray[i];
        }
        // The checksum covers indices 2..35, the command, the length byte and the 32 data bytes.
        msgBuf[4 + 32] = get_checksum(msgBuf, 2, 2 + 32);
        msgBuf[4 + 32 + 1] = 0xda;

        if (SendCmdAndGetResp(3, 38) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnSyncCmd()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xc9;
        msgBuf[3] = get_checksum(msgBuf, 2, 1);
        msgBuf[4] = 0xda;

        if (SendCmdAndGetResp(3, 5) > 0)
        {
            return true;
        }

        return false;
    }

    public bool OnExitBootloader()
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xca;
        msgBuf[3] = get_checksum(msgBuf, 2, 1);
        msgBuf[4] = 0xda;

        // Sent without waiting for a reply, so true only means the write succeeded.
        if (SendCmdAndGetResp(3, 5, false) >= 0)
        {
            return true;
        }

        return false;
    }

    public bool UpdateAppInfo(string filepath, int id, int version, int supportMinVersion)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        msgBuf[2] = 0xc4;
        msgBuf[3] = 0x0e;

        // Builds the same packet as OnUpdateAppInfo, but takes the CRC and length from the file
        // itself.
        using (var filestream = File.OpenRead(filepath))
        {
            int len = (int)filestream.Length;
            byte[] buffer = new byte[len];
            try
            {
                filestream.Read(buffer, 0, len);
                filestream.Close();
            }
            catch (System.Exception)
            {
            }

            // The CRC runs over the whole file buffer; a 4096-byte file puts 00 10 00 00 in bytes
            // 12..15.
            uint crc = CRC32.GetCRC32(buffer, len);
            msgBuf[4] = (byte)(crc & 0xff);
            msgBuf[5] = (byte)((crc >> 8) & 0xff);
            msgBuf[6] = (byte)((crc >> 16) & 0xff);
            msgBuf[7] = (byte)((crc >> 24) & 0xff);
            msgBuf[8] = (byte)(id & 0xff);
            msgBuf[9] = (byte)((id >> 8) & 0xff);
            msgBuf[10] = (byte)(version & 0xff);
            msgBuf[11] = (byte)((version >> 8) & 0xff);
            msgBuf[12] = (byte)(len & 0xff);
            msgBuf[13] = (byte)((len >> 8) & 0xff);
            msgBuf[14] = (byte)((len >> 16) & 0xff);
            msgBuf[15] = (byte)((len >> 24) & 0xff);
            msgBuf[16] = (byte)(supportMinVersion & 0xff);
            msgBuf[17] = (byte)((supportMinVersion >> 8) & 0xff);
            msgBuf[18] = get_checksum(msgBuf, 2, 16);
            msgBuf[19] = 0xda;

        }

        if (SendCmdAndGetResp(3, 20) > 0)
        {
            return true;
        }

        return false;
    }

    public bool SendAppPackage(bool bEncrypt, int offset, int length, byte[] data)
    {
        System.Array.Clear(msgBuf, 0, 128);
        msgBuf[0] = 0x1f;
        msgBuf[1] = 0xce;
        // 0xc6 marks an encrypted chunk and 0xc5 a plain one; the length byte is fixed at 0x29
        // whatever data.Length is.
        msgBuf[2] = bEncrypt ? (byte)0xc6 : (byte)0xc5;
        msgBuf[3] = 0x29;
        // The offset and chunk length are each sent as four little-endian bytes.
        msgBuf[4] = (byte)(offset & 0xff);
        msgBuf[5] = (byte)((offset >> 8) & 0xff);
        msgBuf[6] = (byte)((offset >> 16) & 0xff);
        msgBuf[7] = (byte)((offset >> 24) & 0xff);
        msgBuf[8] = (byte)(length & 0xff);
        msgBuf[9] = (byte)((length >> 8) & 0xff);
        msgBuf[10] = (byte)((length >> 16) & 0xff);
        msgBuf[11] = (byte)((length >> 24) & 0xff);
        int size = 12;
        // The data is copied from index 12, so with three trailing bytes at most 113 bytes fit in
        // the 128-byte buffer.
        for(int i = 0; i < data.Length; ++i)
        {
            msgBuf[size++] = data[i];
        }
        // Two checksums follow the data. With 32 data bytes the first sits at 44 and covers 4..43
        // (offset, length and data), the second sits at 45 and covers 3..44, which includes the
        // first, and the tail at 46 makes 47 bytes.
        msgBuf[size++] = get_checksum(msgBuf, 4, (8 + data.Length));
        msgBuf[size++] = get_checksum(msgBuf, 3, (10 + data.Length));
        msgBuf[size++] = 0xda;

        // Written without a read; GetAppPackageResp has to be called next to collect the device's
        // reply.
        if(SendCmd(3, (ulong)size) > 0)
        {
            return true;
        }

        return false;
    }

    public bool GetAppPackageResp()
    {
        // Reads the reply into msgBuf with the 500 ms timeout and logs bytes 4..7 as decimals.
        if (GetResp(3) > 0)
        {
            Debug.Log(string.Format("recv:{0:d}_{1:d}_{2:d}_{3:d}", msgBuf[4], msgBuf[5], msgBuf[6], msgBuf[7]));
            return true;
        }
        return false;
    }

    public string GetOpenFileName(string title, string defext)
    {
        // Fills an OpenFileName structure for WindowDll.GetOpenFileName to show a file-open dialog
        // for .bin files.
        OpenFileName ofn = new OpenFileName();


        // The structure's own marshalled size is stored in it.
        ofn.structSize = Marshal.SizeOf(ofn);

        ofn.filter = "Bin Files\0*.bin\0\0";//多个选项中间用\0隔开，\0\0表示结束 

        // 256 NUL characters give the dialog space to write the chosen path; maxFile tells it that
        // size.
        ofn.file = new string(new char[256]);

        ofn.maxFile = ofn.file.Length;

        ofn.fileTitle = new string(new char[64]);

        ofn.maxFileTitle = ofn.fileTitle.Length;

        // The dialog starts in the StreamingAssets folder, with forward slashes turned into
        // backslashes.
        string sfPath = Application.streamingAssetsPath;
        sfPath = sfPath.Replace('/', '\\');
        ofn.initialDir = sfPath;

        ofn.title = title;
        ofn.defExt = defext;

        //注意 一下项目不一定要全选 但是0x00000008项不要缺少 
        //OFN_EXPLORER|OFN_FILEMUSTEXIST|OFN_PATHMUSTEXIST| OFN_ALLOWMULTISELECT|OFN_NOCHANGEDIR  
        ofn.flags = 0x00080008 | 0x00000200 | 0x00000800 | 0x00001000;//OFN_EXPLORER | OFN_FILEMUSTEXIST | OFN_PATHMUSTEXIST| OFN_ALLOWMULTISELECT | OFN_NOCHANGEDIR  

        // On success ofn.file holds the chosen path, which is logged and returned.
        if (WindowDll.GetOpenFileName(ofn))
        {
            Debug.Log("Selected file with full path:" + ofn.file);
            return ofn.file;
        }

        // An empty string is returned when the dialog returns false.
        return string.Empty;
    }

}
