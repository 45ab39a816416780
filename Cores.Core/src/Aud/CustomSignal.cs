using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;

namespace Cores.Core.Aud
{
    /// <summary>
    /// A sound file played as one of the custom signals (Custom1, Custom2), with the offset that
    /// calibrates its level.
    /// </summary>
    public class CustomSignal : ICustomSignal
    {
        public SignalType Signal { get; set; }

        public CustomSignalType SignalType { get; set; } = CustomSignalType.Main;

        /// <summary>File name of the signal, without its folder.</summary>
        public string File { get; set; }

        /// <summary>Full path of the file that is played.</summary>
        public string Path { get; set; }

        /// <summary>Level correction [dB] of the file.</summary>
        public double CalibrationOffset { get; set; }

        public string Name => string.IsNullOrEmpty(File) ? Signal.ToString() : System.IO.Path.GetFileNameWithoutExtension(File);

        public string ToolTip => Path;
    }
}
