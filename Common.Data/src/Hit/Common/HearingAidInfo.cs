using System;
using Common.Data.Helpers;
using Common.Interfaces.Core.Hit;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Hit.Common
{
    /// <summary> Info about hearing aid being tested.</summary>
    public class HearingAidInfo : ICloneable
    {
        #region Constructor
        /// <summary> Default constructor </summary>
        public HearingAidInfo()
        {
        }

        /// <summary> Ctor. </summary>
        public HearingAidInfo(string name, string serial = null)
        {
            // The serial is optional and stays null when it is not given.
            this.Name = name;
            this.Serial = serial;
        }
        #endregion

        /// <summary> The serial number of the tested DUT. </summary>
        public string Serial { get; set; }
        /// <summary> The name of the tested DUT. </summary>
        public string Name { get; set; }
        /// <summary> The battery level of the tested DUT. </summary>
        public double? Voltage { get; set; }

        /// <summary> Gets or sets the type of battery pill. </summary>
        public BatteryPillType? BatteryPill { get; set; }

        /// <inheritdoc />
        public object Clone()
        {
            // The clone comes from CloneHelper, so any property added to this class is copied
            // without a change to this method.
            return CloneHelper.CloneObject(this);
        }
    }
}
