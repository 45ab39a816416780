// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// Device classes: HID mode switch, product data, calibration records

public unsafe partial struct CModeSwitch
{
    public bool WriteProductSignature(CProductSignature* signature) => throw new System.NotSupportedException();
    public void UpdateProductSignature(CProductSignature* signature) => throw new System.NotSupportedException();
}
public unsafe struct CHidSwitch { }
public unsafe struct CMemoryObject { }
public unsafe struct CRemProductData3 { }
public unsafe struct CRemProductData { }
public unsafe struct CProductSignature
{
    public fixed char Serial[16];
    public uint ProductCode;
    public uint Features;
    public uint Options;
    public uint OEM;
    public uint Licensing;

    public static void DeleteImpl(void* p) => throw new System.NotSupportedException();
}
public unsafe struct CAudCalEnvironment { }
public unsafe struct CPixCrypto { }
public unsafe struct CProductDataV3
{
    public unsafe struct CBoxCalBase { }
    public unsafe struct CBoxFreqCal { }
    public unsafe struct CBoxLevelCal { }
}
public unsafe struct CProductInfoLicense { }
public unsafe struct CAudProductData
{
    public unsafe struct CCalData { }
}
public unsafe struct CProductDataHeader { }
public unsafe struct CCalPoint { }
public unsafe struct CBtRemProductData { }
public unsafe struct CDlgProductInfo { }
public unsafe struct CAudTransducerCalData
{
    public unsafe struct CCalEntry { }
}
public unsafe struct fm { public unsafe struct CBoxCalBase { } }

namespace Hardware.CommonHardware
{
    public unsafe struct CModeSwitchEx { }
}
