using Hardware.Impedance.NORRINIX;
using Xunit;

namespace Tests.HardwareImpedance
{
    public class ImpSourceCreatorTests
    {
        // ImpHardwareManager lists the creator by Name and selects the source by that same name.
        [Fact]
        public void CreatesANewSourceUnderTheListedName()
        {
            var creator = new ImpSourceCreator();

            var first = creator.CreateImpSource();

            Assert.Equal(creator.Name, first.Name);
            Assert.NotSame(first, creator.CreateImpSource());
        }
    }
}
