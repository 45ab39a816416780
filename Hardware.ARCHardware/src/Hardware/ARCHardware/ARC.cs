namespace Hardware.ARCHardware
{
    /// <summary>
    /// The ARC device, to which the mixer lines and the sound monitor of this assembly belong. The
    /// device itself is driven by native code of the device layer, which is not rebuilt.
    /// </summary>
    internal class ARC
    {
    }
}
