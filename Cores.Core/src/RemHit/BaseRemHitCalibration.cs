/*
 * Keeps REM/HIT microphone calibration in memory as a dictionary keyed by ear side. Each side
 * holds a device serial, a reference curve and one entry per microphone type. Getters only look
 * things up and return null or 0 for anything absent. Setters go through GetSide and GetEntry,
 * which create missing or null containers on demand. Changing a microphone entry raises
 * CalibrationChanged with that side and type, while loading or clearing raises it per side with
 * Undefined. The whole map round-trips as indented UTF-8 JSON through ToBinary/FromBinary, which
 * Export and Import wrap with file access.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Newtonsoft.Json;

namespace Cores.Core.RemHit
{
    /// <summary>
    /// Common REM/HIT microphone calibration: per ear side the device serial, the reference curve and
    /// one entry (serial, time, value) per microphone. Derived classes add the device storage.
    /// </summary>
    public abstract class BaseRemHitCalibration : IRemHitCalibration, IDisposable
    {
        /// <summary>
        /// Never null: the constructor and the Calibration setter put an empty dictionary in place
        /// of null, and FromBinary assigns only a non-null result. Values inside may still be null,
        /// which every lookup below treats as absent.
        /// </summary>
        private IDictionary<Earside, RemHitCalibrationData> m_calibration;

        /// <summary>
        /// Both offsets are stored as given and only exposed through the virtual properties; the
        /// parameterless constructor passes 0 for each.
        /// </summary>
        protected BaseRemHitCalibration(double baseRefOffset, double baseProbeOffset)
        {
            BaseRefOffset = baseRefOffset;
            BaseProbeOffset = baseProbeOffset;
            m_calibration = new Dictionary<Earside, RemHitCalibrationData>();
        }

        protected BaseRemHitCalibration() : this(0, 0)
        {
        }

        public virtual double BaseRefOffset { get; }

        public virtual double BaseProbeOffset { get; }

        public event Action<Earside, RemHitCalibrationType> CalibrationChanged;

        public virtual IDictionary<Earside, RemHitCalibrationData> Calibration
        {
            get { return m_calibration; }
            // The given dictionary is assigned directly, so later changes made through the
            // caller's reference show up here.
            set { m_calibration = value ?? new Dictionary<Earside, RemHitCalibrationData>(); }
        }

        public virtual bool SupportSerial => false;

        /// <summary>
        /// Lets derived classes raise CalibrationChanged; with no subscribers nothing happens.
        /// </summary>
        protected void OnCalibrationChanged(Earside earside, RemHitCalibrationType micType)
        {
            CalibrationChanged?.Invoke(earside, micType);
        }

        /// <summary>
        /// Used only on write paths, so reading never adds a side. A missing key or a null value is
        /// replaced by a new empty RemHitCalibrationData stored under that side.
        /// </summary>
        private RemHitCalibrationData GetSide(Earside earside)
        {
            if (!m_calibration.TryGetValue(earside, out RemHitCalibrationData data) || data == null)
            {
                data = new RemHitCalibrationData();
                m_calibration[earside] = data;
            }
            return data;
        }

        /// <summary>
        /// Same create-on-demand rule one level down: the setters of single fields (serial, time,
        /// value) need an entry object to write into.
        /// </summary>
        private RemHitMicrophoneData GetEntry(Earside earside, RemHitCalibrationType micType)
        {
            RemHitCalibrationData side = GetSide(earside);
            if (!side.Data.TryGetValue(micType, out RemHitMicrophoneData entry) || entry == null)
            {
                entry = new RemHitMicrophoneData();
                side.Data[micType] = entry;
            }
            return entry;
        }

        public virtual RemHitMicrophoneData GetData(Earside earside, RemHitCalibrationType micType)
        {
            // Pure lookup that adds nothing: null when the side is missing or null, or when the
            // microphone has no entry. An entry stored as null through SetData also comes back as
            // null.
            return m_calibration.TryGetValue(earside, out RemHitCalibrationData side) && side != null
                   && side.Data.TryGetValue(micType, out RemHitMicrophoneData entry) ? entry : null;
        }

        public virtual void SetData(Earside earside, RemHitCalibrationType micType, RemHitMicrophoneData data)
        {
            // Stores the given object as is, null included; a null entry makes GetData return null
            // and IsValid false for that microphone.
            GetSide(earside).Data[micType] = data;
            OnCalibrationChanged(earside, micType);
        }

        public virtual string GetDeviceSerial(Earside earside)
        {
            // The side?. guards a side key that maps to null; a missing side also yields null.
            return m_calibration.TryGetValue(earside, out RemHitCalibrationData side) ? side?.DeviceSerial : null;
        }

        public virtual void SetDeviceSerial(Earside earside, string serial)
        {
            GetSide(earside).DeviceSerial = serial;
        }

        public virtual string GetSerial(Earside earside, RemHitCalibrationType micType)
        {
            return GetData(earside, micType)?.Serial;
        }

        public virtual void SetSerial(Earside earside, RemHitCalibrationType micType, string serial)
        {
            // Sets only Serial; a newly created entry keeps default time and value.
            GetEntry(earside, micType).Serial = serial;
            OnCalibrationChanged(earside, micType);
        }

        public virtual DateTime? GetCalibrationTime(Earside earside, RemHitCalibrationType micType)
        {
            return GetData(earside, micType)?.CalibrationTime;
        }

        public virtual void SetCalibrationTime(Earside earside, RemHitCalibrationType micType, DateTime? calTime)
        {
            GetEntry(earside, micType).CalibrationTime = calTime;
            OnCalibrationChanged(earside, micType);
        }

        public virtual bool SetCalValue(Earside earside, RemHitCalibrationType micType, double value)
        {
            // Rejects NaN and ±infinity before any entry is created, so a bad value changes no
            // state, raises no event and returns false.
            if (double.IsNaN(value) || double.IsInfinity(value))
                return false;
            GetEntry(earside, micType).Value = value;
            OnCalibrationChanged(earside, micType);
            return true;
        }

        public virtual double GetCalValue(Earside earside, RemHitCalibrationType micType)
        {
            // An absent entry reads as 0, the same as a stored 0; use GetData to tell the two
            // apart.
            return GetData(earside, micType)?.Value ?? 0;
        }

        public virtual GainPoint[] GetReferenceCurve(Earside earside)
        {
            return m_calibration.TryGetValue(earside, out RemHitCalibrationData side) ? side?.ReferenceCurve : null;
        }

        public virtual void SetReferenceCurve(Earside earside, GainPoint[] referenceCurve)
        {
            // Like SetDeviceSerial, this raises no CalibrationChanged.
            GetSide(earside).ReferenceCurve = referenceCurve;
        }

        /// <summary>
        /// A side is valid when both its reference and its probe microphone hold a calibration;
        /// Both asks it of the left and the right side.
        /// </summary>
        public virtual bool IsValid(Earside earside = Earside.Both)
        {
            // Both is the two single sides combined. For example, if left has reference and probe
            // but right has only reference, the result is false.
            if (earside == Earside.Both)
                return IsValid(Earside.Left) && IsValid(Earside.Right);
            // Only the presence of the two entries counts, not their values or times.
            return GetData(earside, RemHitCalibrationType.Reference) != null
                   && GetData(earside, RemHitCalibrationType.Probe) != null;
        }

        public virtual bool Export(string path)
        {
            try
            {
                // Only IO and permission failures become false; any other exception type is not
                // caught here.
                File.WriteAllBytes(path, ToBinary());
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public virtual bool Import(string path)
        {
            try
            {
                // A missing file gives false without throwing; otherwise the result of FromBinary
                // is returned.
                return File.Exists(path) && FromBinary(File.ReadAllBytes(path));
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public virtual byte[] ToBinary()
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(m_calibration, Formatting.Indented));
        }

        public virtual bool FromBinary(byte[] data)
        {
            // Null or empty input is rejected before parsing and leaves the current calibration in
            // place.
            if (data == null || data.Length == 0)
                return false;
            try
            {
                var calibration = JsonConvert.DeserializeObject<Dictionary<Earside, RemHitCalibrationData>>(Encoding.UTF8.GetString(data));
                // JSON text that parses to null, such as the literal null, is refused the same
                // way.
                if (calibration == null)
                    return false;
                // Assigned only after successful parsing, so a JsonException leaves the previous
                // calibration untouched.
                m_calibration = calibration;
            }
            catch (JsonException)
            {
                return false;
            }
            // One event per side present in the loaded data, with Undefined standing for the whole
            // side. ToList snapshots the keys, so a handler that changes the dictionary cannot
            // break the loop.
            foreach (Earside earside in m_calibration.Keys.ToList())
                OnCalibrationChanged(earside, RemHitCalibrationType.Undefined);
            return true;
        }

        public virtual void Clear(Earside earside)
        {
            // Both becomes left and right, each raising its own event.
            if (earside == Earside.Both)
            {
                Clear(Earside.Left);
                Clear(Earside.Right);
                return;
            }
            // The side is replaced by an empty data object rather than removed, so afterwards its
            // serial and curve read null and IsValid is false.
            m_calibration[earside] = new RemHitCalibrationData();
            OnCalibrationChanged(earside, RemHitCalibrationType.Undefined);
        }

        /// <summary>
        /// Without a device storage there is nothing to save to: null means not supported.
        /// </summary>
        public virtual bool? Save(Earside earside = Earside.Both)
        {
            return null;
        }

        public virtual void Dispose()
        {
        }
    }
}
