/*
 * Keeps the speaker calibrations in an observable collection. The collection is filled from one
 * JSON file when the manager is constructed, and Save writes the whole collection back to that
 * file. Lookups go by Guid. Reading and writing share the same serializer settings, which store
 * enums as names and build a SpeakerCalibrationData wherever a calibration holds an
 * ISpeakerCalibrationData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Interfaces.Core.RemHit;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// The speaker calibrations of the free-field speakers, kept in one JSON file; the file is read
    /// when the manager is made and written by Save.
    /// </summary>
    public class SpeakerCalibrationManager : ISpeakerCalibrationManager
    {
        private readonly string m_path;
        private readonly ObservableCollection<ISpeakerCalibration> m_speakerCalibrations = new ObservableCollection<ISpeakerCalibration>();

        public SpeakerCalibrationManager(string path)
        {
            // The path is kept for Save, and Load runs at once, so the collection is filled before
            // any other call.
            m_path = path;
            Load();
        }

        public IObservableCollection<ISpeakerCalibration> SpeakerCalibrations => m_speakerCalibrations;

        /// <summary>
        /// Returns null when no calibration has the Guid, and the first one in collection order
        /// when several share it.
        /// </summary>
        public ISpeakerCalibration GetSpeakerCalibration(Guid guid)
        {
            return m_speakerCalibrations.FirstOrDefault(c => c.Guid == guid);
        }

        public void Save()
        {
            // A bare file name has no directory part, so no folder is made and the file is written
            // relative to the current directory.
            var folder = Path.GetDirectoryName(m_path);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            File.WriteAllText(m_path, JsonConvert.SerializeObject(m_speakerCalibrations.ToList(), Formatting.Indented, Settings()));
        }

        private void Load()
        {
            // The collection is cleared first. A missing path or file leaves it empty, and a file
            // holding JSON null counts as an empty list. Malformed JSON throws out of the
            // constructor, because nothing here catches it.
            m_speakerCalibrations.Clear();
            if (string.IsNullOrEmpty(m_path) || !File.Exists(m_path))
                return;
            var calibrations = JsonConvert.DeserializeObject<List<SpeakerCalibration>>(File.ReadAllText(m_path), Settings());
            foreach (var calibration in calibrations ?? new List<SpeakerCalibration>())
                m_speakerCalibrations.Add(calibration);
        }

        private static JsonSerializerSettings Settings()
        {
            // Json.NET cannot create an interface type, so DataConverter supplies the concrete
            // class when reading.
            return new JsonSerializerSettings { Converters = { new StringEnumConverter(), new DataConverter() } };
        }

        /// <summary>
        /// Reads the side data of a calibration as SpeakerCalibrationData.
        /// </summary>
        private class DataConverter : CustomCreationConverter<ISpeakerCalibrationData>
        {
            public override ISpeakerCalibrationData Create(Type objectType)
            {
                return new SpeakerCalibrationData();
            }
        }
    }
}
