using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Core.Aud
{
    /// <summary>
    /// Provides interface to the audiometer transducer manager.
    /// </summary>
    public interface ITransducerManager
    {
        /// <summary>
        /// Observable so the user interface updates when transducers are added or removed.
        /// </summary>
        IObservableCollection<ITransducer> Transducers { get; }
        /// <summary>
        /// Which transducer sits on which output; GetTransducer(OutputType) resolves through this.
        /// </summary>
        ITransducerOutputMap OutputMap { get; }
        /// <summary>
        /// Settable so the manager can be rebound when the hardware changes.
        /// </summary>
        IHardware Hardware { set; get; }
        /// <summary>
        /// Couplers a calibration can refer to through CouplerId and NormCouplerId.
        /// </summary>
        IList<ICoupler> Couplers { get; }
        /// <summary>
        /// Looks up by physical output; the overload below looks up by transducer kind, and both
        /// may find the same transducer.
        /// </summary>
        ITransducer GetTransducer(OutputType output);
        ITransducer GetTransducer(TransducerType output);

        ///<summary>
        /// Finds a transducer with a respective id
        ///</summary>
        ///<param name="Id">The id of a transducer</param>
        ///<returns>An Interfaces.Transducers._ITransducer object if found, otherwise null</returns>
        ITransducer FindTransducer(string Id);

        /// <summary>
        /// Manager-wide standard; each calibration also carries its own Standard.
        /// </summary>
        AudStandard Standard { get; set; }

        /// <summary>
        /// Shared storage that PrepareSave and Save of each calibration write to.
        /// </summary>
        IAudiometerCalibrationStorage CalibrationStorage { get; }

        /// <summary>
        /// Creates a new transducer of a specific type.
        /// </summary>
        /// <param name="id">Transducer id.</param>
        /// <param name="type">Transducer type.</param>
        /// <param name="subType">Transducer subtype.</param>
        ITransducer CreateTransducer(string id, TransducerType type, TransducerSubType subType, TransducerFlags flags = TransducerFlags.None);

        /// <summary>
        /// Imports calibration for all transducers.
        /// </summary>
        /// <param name="path">Path to a file.</param>
        /// <returns>Success flag.</returns>
        bool ImportCalibration(string path = null);

        /// <summary>
        /// Exports a transducer's calibration.
        /// </summary>
        /// <param name="transducer">Transducer.</param>
        /// <param name="path">Path to a file.</param>
        /// <returns>Success flag.</returns>
        bool ExportCalibration(ITransducer transducer, string path = null);

        /// <summary>
        /// Writes one calibration through CalibrationStorage; the bulk path is ImportCalibration.
        /// </summary>
        void SaveCalibration(ITransducerCalibration calibration);
        /// <summary>
        /// Removes a stored calibration; the transducer itself remains in Transducers.
        /// </summary>
        void DeleteCalibration(ITransducerCalibration calibration);
    }
}
