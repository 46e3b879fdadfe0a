/// <summary>
/// Binding of one board input: device, function, values and panel key id.
/// </summary>
public struct PcbIndexData
{
    public byte devType;
    public byte funType;
    public int validValue;
    public int releaseValue;
    public int keyId;
}
