using System;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Hardware.Impedance.VelraVel
{
    /// <summary>
    /// Stand-in for the tympanometers of this assembly. Their drivers are native code of the device
    /// layer, which is not rebuilt: a source finds no device, so it never starts and delivers no
    /// data, and it makes no licence key.
    /// </summary>
    public abstract class VelraVelImpSource : IImpSource
    {
#pragma warning disable 67
        public event Action<Earside, object, DateTime?> NewTympCurveReady;
        public event Action<Earside, object, DateTime?> NewReflexLineReady;
        public event Action<string> Error;
#pragma warning restore 67

        public abstract string Id { get; }
        public string Name => Id;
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

    public class Lorvenia202ImpSource : VelraVelImpSource
    {
        public const string TympName = "Lorvenia 202";

        public override string Id => TympName;

        public static bool MakeLicense(string keyDir, string serial) => false;
    }

    public class Lorvenia302ImpSource : VelraVelImpSource
    {
        public const string TympName = "Lorvenia 302";

        public override string Id => TympName;

        public static bool MakeLicense(string keyDir, string serial) => false;
    }

    public class Lorvenia102CImpSource : VelraVelImpSource
    {
        public const string TympName = "Lorvenia 102C";

        public override string Id => TympName;

        public static bool MakeLicense(string keyDir, string serial) => false;
    }
}
