using System;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Hardware.Impedance.NORRINIX
{
    /// <summary>
    /// Stand-in for the GSI39 tympanometer driver, whose device code is not part of this source and
    /// is not rebuilt: the source finds no device, so it never starts and delivers no data.
    /// </summary>
    public class GSI39ImpSource : IImpSource
    {
        public const string TympName = "GSI39";

#pragma warning disable 67
        public event Action<Earside, object, DateTime?> NewTympCurveReady;
        public event Action<Earside, object, DateTime?> NewReflexLineReady;
        public event Action<string> Error;
#pragma warning restore 67

        public string Id => TympName;
        public string Name => TympName;
        public string Serial => null;

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public bool IsStarted => false;

        public void Transfer()
        {
        }

        public bool DoesAutoTransfer => false;
        public bool CanLoadFiles => false;

        public void LoadFile(string path)
        {
        }

        public string DataPath => null;
        public string DataFilter => null;
        public ISettings Settings => null;
    }
}
