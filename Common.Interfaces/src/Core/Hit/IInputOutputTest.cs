/*
 * Input-output test configured by frequencies, LevelStart, LevelStep and a true-RMS flag;
 * ResultData holds a list of probe-point arrays, and live data is sent too.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Common;

namespace Common.Interfaces.Core.Hit
{
    public interface IInputOutputTest : IHitTest, INotifyPropertyChanged, IHitTestLiveData
    {
        IList<int> Frequencies { get; set; }
        int LevelStep { get; set; }
        int LevelStart { get; set; }
        bool UseTrueRms { get; set; }
        IList<ProbePoint[]> ResultData { get; }
    }
}
