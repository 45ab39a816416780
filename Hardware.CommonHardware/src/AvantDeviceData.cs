/// <summary>
/// Plain holder for the five product-signature values that AvantHardwareDevice.DeviceData copies
/// out.
/// </summary>
public class AvantDeviceData
{
    public uint ProductCode;
    public uint Features;
    public uint Options;
    public uint OEM;
    public uint Licensing;

    public AvantDeviceData()
    {
    }
}
