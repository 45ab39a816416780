// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// Types that ARCHardware's Module1 points at, beside those of Crt.cs and Devices.cs.

// gcroot<> handle under the decompiler's short name
public unsafe struct g { }
