using System;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Rem
{
    /// <summary>
    /// Indicates MPO is warning control
    /// </summary>
    public interface IMpoControl
    {
        /// <summary>
        /// Turns the warning on or off.
        /// </summary>
        bool IsActive { set; get; }
        /// <summary>
        /// Runs twice unless told otherwise.
        /// </summary>
        void Start(int runCount = 2);

        /// <summary>
        /// Offset applied to the reference.
        /// </summary>
        int ReferenceOffset { get; }

        /// <summary>
        /// Level the MPO is measured toward.
        /// </summary>
        int TargetLevel { set; get; }
        /// <summary>
        /// Returns the MPO points for one ear.
        /// </summary>
        ProbePoint[] MakeMpo(Earside earside);
        /// <summary>
        /// True when MakeMpo has data.
        /// </summary>
        bool IsDataAvailable { get; }
        /// <summary>
        /// Forgets the measured data.
        /// </summary>
        void Clear();
        /// <summary>
        /// Raised with the measured points for an ear.
        /// </summary>
        event Action<Earside, ProbePoint[]> DataAvailable;
        /// <summary>
        /// True when the run completed, false when it was cancelled.
        /// </summary>
        event Action<bool> Finished;  // argument is true if run was completed successfully and false if it was cancelled
    }
}
