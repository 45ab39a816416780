using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Services;

namespace Cores.Core.Aud
{
    /// <summary>
    /// The transducers of the audiometer: one per calibration in the hardware's calibration storage,
    /// each output of the device mapped to one of them. The list is read anew when other hardware
    /// is set and kept when the hardware goes, so recorded data can still name its transducers.
    /// </summary>
    public class TransducerManager : ITransducerManager
    {
        // The storage of a device that keeps its calibrations in an older form hands them over
        // through this method, which the storage interface does not carry.
        private const string LegacyCalibrationsMethod = "GetLegacyCalibrationDatasFromEprom";
        private const string CalibrationFolder = "Calibration";
        private const string CalibrationExtension = ".cal";

        private readonly ObservableCollection<ITransducer> m_transducers = new ObservableCollection<ITransducer>();
        // Transducers made for data of other devices (CreateTransducer); found, but not offered.
        private readonly List<ITransducer> m_created = new List<ITransducer>();
        private IHardware m_hardware;
        private IAudiometerCalibrationStorage m_storage;
        private ITransducerOutputMap m_outputMap;
        private AudStandard m_standard;

        public IObservableCollection<ITransducer> Transducers => m_transducers;

        public ITransducerOutputMap OutputMap => m_outputMap;

        public IHardware Hardware
        {
            get => m_hardware;
            set
            {
                if (value == m_hardware)
                    return;
                m_hardware = value;
                m_storage = value?.Device?.GetInterface<IAudiometerCalibrationStorage>();
                if (m_storage != null)
                    Load();
            }
        }

        public IList<ICoupler> Couplers => ReferenceLevels.Couplers;

        public AudStandard Standard
        {
            get => m_standard;
            set
            {
                m_standard = value;
                foreach (var transducer in m_transducers.Concat(m_created))
                    transducer.Standard = value;
            }
        }

        public IAudiometerCalibrationStorage CalibrationStorage => m_storage;

        /// <summary>
        /// The transducer mapped on the output (its side left aside), null when none is.
        /// </summary>
        public ITransducer GetTransducer(OutputType output)
        {
            return m_outputMap != null && m_outputMap.OutputMap.TryGetValue(output.Output(), out var transducer) ? transducer : null;
        }

        /// <summary>
        /// The transducer of that kind on the first output that has one, else the first of that kind.
        /// </summary>
        public ITransducer GetTransducer(TransducerType output)
        {
            return m_outputMap?.OutputMap.OrderBy(p => p.Key).Select(p => p.Value).FirstOrDefault(t => t?.Type == output)
                   ?? m_transducers.FirstOrDefault(t => t.Type == output);
        }

        public ITransducer FindTransducer(string Id)
        {
            return m_transducers.FirstOrDefault(t => t.Id == Id) ?? m_created.FirstOrDefault(t => t.Id == Id);
        }

        public ITransducer CreateTransducer(string id, TransducerType type, TransducerSubType subType, TransducerFlags flags = TransducerFlags.None)
        {
            var transducer = new Transducer(this, id, type, subType, flags) { Standard = m_standard };
            m_created.Add(transducer);
            return transducer;
        }

        /// <summary>
        /// Reads the calibration of each transducer from its file "id.cal" in the folder (the one
        /// path names or lies in, by default the Calibration folder of the data path) and saves it;
        /// true when one was imported.
        /// </summary>
        public bool ImportCalibration(string path = null)
        {
            var folder = path == null ? DefaultFolder : Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            bool imported = false;
            foreach (var transducer in m_transducers.Where(t => t.Calibration != null).ToList())
            {
                var file = Path.Combine(folder, transducer.Id + CalibrationExtension);
                if (File.Exists(file) && transducer.Calibration.Import(file))
                {
                    SaveCalibration(transducer.Calibration);
                    imported = true;
                }
            }
            return imported;
        }

        /// <summary>
        /// Writes the transducer's calibration to path, by default to "id.cal" in the Calibration
        /// folder of the data path.
        /// </summary>
        public bool ExportCalibration(ITransducer transducer, string path = null)
        {
            if (transducer?.Calibration == null)
                return false;
            path = path ?? Path.Combine(DefaultFolder, transducer.Id + CalibrationExtension);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            transducer.Calibration.Export(path);
            return File.Exists(path);
        }

        /// <summary>
        /// Puts the calibration in the storage in place of the transducer's former one, saves it
        /// and gives it to the transducer.
        /// </summary>
        public void SaveCalibration(ITransducerCalibration calibration)
        {
            if (m_storage == null || m_storage.IsReadOnly || !calibration.PrepareSave(m_storage))
                return;
            // At the former one's place: a storage without an output map maps the outputs in its order.
            var calibrations = m_storage.Calibrations.Select(c => c.TransducerId == calibration.TransducerId ? calibration : c).ToList();
            m_storage.Clear();
            foreach (var stored in calibrations.Contains(calibration) ? calibrations : calibrations.Append(calibration))
                m_storage.Add(stored);
            if (calibration.Save(m_storage))
                m_storage.Save();
            var transducer = FindTransducer(calibration.TransducerId);
            if (transducer != null)
                transducer.Calibration = calibration;
        }

        /// <summary>
        /// Takes the calibration out of the storage and clears its levels.
        /// </summary>
        public void DeleteCalibration(ITransducerCalibration calibration)
        {
            if (m_storage == null || m_storage.IsReadOnly)
                return;
            m_storage.Remove(calibration.TransducerId);
            calibration.Clear();
            m_storage.Save();
        }

        /// <summary>
        /// The output the transducer is mapped on, else the first output that can take it.
        /// </summary>
        internal OutputType GetOutput(ITransducer transducer)
        {
            var mapped = m_outputMap?.OutputMap.Where(p => p.Value == transducer).Select(p => p.Key).FirstOrDefault() ?? OutputType.Undefined;
            return mapped != OutputType.Undefined ? mapped : TransducerOutputs.FirstOrDefault(o => o.CanAssignTransducer(transducer.Type, transducer.Flags));
        }

        private static string DefaultFolder => Path.Combine(SeldavexServiceProvider.Resolve<IConfiguration>().DataPath, CalibrationFolder);

        /// <summary>
        /// The device's transducer outputs, or every transducer output when the device names none.
        /// </summary>
        private IEnumerable<OutputType> TransducerOutputs =>
            (m_hardware?.Device?.Outputs ?? OutputTypeExtensions.GetTransducerOutputs()).Select(o => o.Output()).Where(o => o.IsTransducer()).Distinct();

        /// <summary>
        /// One transducer per stored calibration (those of an older storage when it holds none),
        /// the same object again for an id seen before; the storage's output map, or a new one that
        /// gives each output the first transducer it can take that no other output has.
        /// </summary>
        private void Load()
        {
            m_storage.Load();
            var calibrations = m_storage.Calibrations.ToList();
            if (calibrations.Count == 0)
            {
                calibrations = LegacyCalibrations();
                foreach (var calibration in calibrations)
                    m_storage.Add(calibration);
            }

            var transducers = new List<ITransducer>();
            foreach (var calibration in calibrations.Where(c => !string.IsNullOrEmpty(c.TransducerId)))
            {
                var transducer = m_transducers.FirstOrDefault(t => t.Id == calibration.TransducerId) ?? NewTransducer(calibration.TransducerId);
                transducer.Calibration = calibration;
                transducer.Standard = m_standard;
                transducers.Add(transducer);
            }
            m_transducers.Update(transducers);

            if (m_storage.OutputMap == null)
            {
                var map = new TransducerOutputMap(FindTransducer);
                foreach (var output in TransducerOutputs)
                {
                    var candidates = transducers.Where(t => t.Flags.IsVisible() && output.CanAssignTransducer(t.Type, t.Flags)).ToList();
                    var transducer = candidates.FirstOrDefault(t => !map.OutputMap.Values.Contains(t)) ?? candidates.FirstOrDefault();
                    if (transducer != null)
                        map.OutputMap[output] = transducer;
                }
                m_storage.OutputMap = map;
            }
            m_outputMap = m_storage.OutputMap;
        }

        private List<ITransducerCalibration> LegacyCalibrations()
        {
            var method = m_storage.GetType().GetMethod(LegacyCalibrationsMethod, new[] { typeof(ITransducerManager) });
            return (method?.Invoke(m_storage, new object[] { this }) as IEnumerable<ITransducerCalibration>)?.ToList() ?? new List<ITransducerCalibration>();
        }

        private ITransducer NewTransducer(string id)
        {
            var model = ReferenceLevels.Find(id);
            return model != null ? new Transducer(this, model) : new Transducer(this, id, TransducerType.Undefined, TransducerSubType.Undefined, TransducerFlags.None);
        }
    }
}
