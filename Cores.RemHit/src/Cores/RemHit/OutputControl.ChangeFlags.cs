using System;

namespace Cores.RemHit
{
  public unsafe partial class OutputControl
  {
    /// <summary>
    /// The settings changed since the last update; the setters OR them into m_changeFlags.
    /// </summary>
    [Flags]
    enum ChangeFlags
    {
      None = 0,
      EnabledOutput = 1,
      Level = 2,
      OutputType = 4,
      Frequency = 8,
      SignalType = 16,
      Playing = 32,
      Equalization = 64,
      Compressor = 128
    }
  }
}
