/*
 * Declares ALNOZOSoundMonitor as an empty nested class of the partial ALNOZO class.
 */
using Common.Interfaces.Hardware;
using Core.Types;

namespace Hardware.SoldaVo
{
    partial class ALNOZO
    {
        internal class ALNOZOSoundMonitor
        {
        }
    }
}
