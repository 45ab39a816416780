using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Common.Config.Helpers;
using Common.Interfaces;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Newtonsoft.Json;

namespace Common.Config.Suite.Aud
{
    /// <summary>
    /// Keeps per-signal input gain calibration in a JSON file under the configured data path,
    /// exposed through the lazily created Current instance. Gains are stored in a case-insensitive
    /// dictionary keyed by signal type, ear side and, for media signals, playlist id. Setters mark
    /// the instance changed and raise InputGainChanged. Nothing is written until Save runs at
    /// process exit or finalization.
    /// </summary>
    public class InputCalibrationSettings
    {
        private const string CalibrationFile = @"Calibration\AudiometryInput.json";
        
        public static InputCalibrationSettings Current => m_inputCalibrationSettings ?? (m_inputCalibrationSettings = new InputCalibrationSettings());
        private static InputCalibrationSettings m_inputCalibrationSettings;

        private bool m_changed;
        private readonly string m_dataPath;

        [JsonProperty]
        private int Version { get; set; } = 1;

        private InputCalibrationSettings()
        {
            m_dataPath = SuiteProps.Configuration.DataPath;
            // The file is read once, when Current is first accessed.
            JsonTools.Load(this, Path.Combine(m_dataPath, CalibrationFile));
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => Save();
        }

        /// <summary>
        /// Saving happens when the process exits or the finalizer runs, so changes made in a session
        /// are written then, not when they are set.
        /// </summary>
        ~InputCalibrationSettings()
        {
            Save();
        }

        [JsonProperty]
        private Dictionary<string, double> InputGains => m_inputGains;
        private readonly Dictionary<string, double>  m_inputGains = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);
        
        /// <summary>
        /// Builds the same key shape as MakeKey but from SuiteProps.ResourceEnumString text. It is
        /// used only for lookups, so entries stored under this form are read but never written.
        /// </summary>
        private string MakeLegacyKey(SignalType signalType, Earside earside, string playlistId = null)
        {
            if (signalType.IsMono())
                earside = Earside.Both;

            var key = $"{SuiteProps.ResourceEnumString(signalType)},{SuiteProps.ResourceEnumString(earside)}";

            if (signalType.IsMedia() && playlistId != null)
                key += "," + playlistId;
            
            return key;
        }

        /// <summary>
        /// Mono signals always use Earside.Both, so left and right share one gain. For a mono
        /// signal type S, Earside.Left gives "S,Both". A media type M with playlist "p1" and
        /// Earside.Right gives "M,Right,p1".
        /// </summary>
        private string MakeKey(SignalType signalType, Earside earside, string playlistId = null)
        {
            if (signalType.IsMono())
                earside = Earside.Both;

            var key = $"{signalType},{earside}";

            if (signalType.IsMedia() && playlistId != null)
                key += "," + playlistId;
            
            return key;
        }

        /// <summary>
        /// Tries the MakeKey form first and then the resource-text form, and returns null when
        /// neither key is present.
        /// </summary>
        public double? TryGetInputGain(SignalType signalType, Earside inputEarside = Earside.Undefined, string playlistId = null)
        {
            if (m_inputGains.TryGetValue(MakeKey(signalType, inputEarside, playlistId), out var gain))
                return gain;

            if (m_inputGains.TryGetValue(MakeLegacyKey(signalType, inputEarside, playlistId), out gain))
                return gain;
            
            return default;
        }

        /// <summary>
        /// A missing calibration reads as a gain of 0.
        /// </summary>
        public double GetInputGain(SignalType signalType, Earside inputEarside = Earside.Undefined, string playlistId = null)
        {
            if (TryGetInputGain(signalType, inputEarside, playlistId) is { } inputGain)
                return inputGain;

            return 0;
        }

        public void SetInputGain(SignalType signalType, Earside inputSide, double gain)
        {
            SetInputGain(signalType, inputSide, null, gain);
        }

        /// <summary>
        /// Needs at least two entries: index 0 is the left gain and index 1 the right.
        /// </summary>
        public void SetInputGains(SignalType signalType, string  playlistId, double[] gains)
        {
            SetInputGain(signalType, Earside.Left, playlistId, gains[0]);
            SetInputGain(signalType, Earside.Right, playlistId, gains[1]);
        }

        public void SetInputGain(SignalType signalType, Earside inputSide, string playlistId, double gain)
        {
            var key = MakeKey(signalType, inputSide, playlistId);
            // Setting an unchanged value neither marks the file dirty nor raises the event.
            if (m_inputGains.TryGetValue(key, out var current) && current == gain)
                return;

            m_inputGains[key] = gain;
            m_changed = true;
            // Handlers receive the side passed in, not the Both that the key uses for mono
            // signals.
            InputGainChanged?.Invoke(this, signalType, inputSide, playlistId, gain);
        }

        public event Action<InputCalibrationSettings, SignalType, Earside, string, double> InputGainChanged;
        

        private void Save()
        {
            if (m_changed)
            {
                JsonTools.Save(this, Path.Combine(m_dataPath, CalibrationFile), new JsonNumberPrecisionConverter(2));
                // Clearing the flag stops the process-exit save and the finalizer from both
                // writing the same data.
                m_changed = false;
            }
        }
    }
}
