/*
 * Holds a byte array with identifying fields; the empty constructor leaves every field at its
 * default.
 */
using System;

class CalCache
{
    public string Device;
    public string Serial;
    public DateTime Time;
    public UInt32 USize;
    public UInt32 Crc32;
    public byte[] Data;

    public CalCache()
    {
    }
}
