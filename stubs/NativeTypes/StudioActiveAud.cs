// Declaration-only stand-in for native C++ types of the device layer, not rebuilt: the decompiled
// C++/CLI parts point at these types; they carry the names, nested types and members the managed code
// uses, and no behaviour.

// The native audiometer front end that ClrService (StudioAudiometerApi) reports to.
public unsafe struct CStudioActiveAUD
{
    public void OnConnectionChange(bool isOpened) => throw new System.NotSupportedException();
    public void OnPatientResponseChange(bool isDown) => throw new System.NotSupportedException();
}
