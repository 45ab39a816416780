// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// The video capture device of WDM.
public unsafe struct CWdmDevice { }
