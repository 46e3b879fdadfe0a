/// <summary>
/// The standard CRC-32 (reflected polynomial 0xEDB88320, initial value and final xor 0xFFFFFFFF)
/// of a firmware image.
/// </summary>
public class CRC32
{
    public static uint GetCRC32(byte[] buf, int len)
    {
        uint crc = 0xFFFFFFFF;
        for (int i = 0; i < len; ++i)
        {
            crc ^= buf[i];
            for (int bit = 0; bit < 8; ++bit)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
        }
        return ~crc;
    }
}
