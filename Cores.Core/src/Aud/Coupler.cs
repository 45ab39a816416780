using Common.Interfaces.Core.Aud;

namespace Cores.Core.Aud
{
    /// <summary>
    /// A coupler or ear simulator that reference levels are given for; a calibration names the
    /// one it was made with through its CouplerId.
    /// </summary>
    public class Coupler : ICoupler
    {
        public Coupler(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
