using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    /// <summary>
    /// Activate and Deactivate share the optional softReset flag. CreateSignal returns an
    /// ITinnitusSignal, which is disposable.
    /// </summary>
    public interface ITinnitusControl : System.IDisposable
    {
        void Activate(bool softReset = false);
        void Deactivate(bool softReset = false);
        bool IsActive { get; }
        ITinnitusSignal CreateSignal();
        IList<ITinnitusSignal> Signals { get; }
        int MaxFrequency { get; set; }
        double GetMaxLevel(Earside earsdie);
        void Update();

        /// <summary>
        /// The noise band a tinnitus signal shapes (the side index of ITinnitusSignal.SetNoise):
        /// the low band, the high band, or both.
        /// </summary>
        public static class BandIndex
        {
            public const int LoFrequency = 0;
            public const int HiFrequency = 1;
            public const int Both = 2;
        }
    }

}
