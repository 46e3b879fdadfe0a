/*
 * GApi's read thread: what the device sends on its key-setting interface (index 1) outside a
 * command's own answer. A key-function answer fills that pin's GData.pcbIndexData entry, and a
 * calibration report fills GData.correctData while calibration runs; other frames are ignored.
 */
using System.Threading;

public partial class GApi
{
    void MsgReadStart()
    {
        while (bMsgThreadRunning)
        {
            if (hid_read_by_index(1, msgRead, 128, 100) <= 0)
            {
                Thread.Sleep(10);
                continue;
            }
            if (msgRead[0] != KEY_SETTING_ID || msgRead[1] != 0xce)
                continue;

            int pin = msgRead[4] - 1;
            if (msgRead[2] == 0x03 && pin >= 0 && pin < GData.PCB_PLAYER_NUM * GData.PCB_INDEX_NUM)
            {
                SetPcbIndexData(ref GData.pcbIndexData[pin / GData.PCB_INDEX_NUM, pin % GData.PCB_INDEX_NUM]);
            }
            else if (msgRead[2] == 0x55 && GData.isCorrectData)
            {
                // X, Y and Z each give min, centre and max, 16-bit little-endian from [5].
                for (int i = 0; i < 9; ++i)
                {
                    GData.correctData[i / 3, i % 3] = msgRead[5 + i * 2] | (msgRead[6 + i * 2] << 8);
                }
            }
        }
    }
}
