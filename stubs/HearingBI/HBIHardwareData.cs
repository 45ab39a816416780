// Stand-in for HearingBI.HBIHardwareData and the hardware DTOs (HearingBI.DTO), outside code no
// registry serves. Written from the Studio's callers: the hardware in use is described, cached
// (one entry per module and device) and turned into packets for the service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using HearingBI.DTO;
using Newtonsoft.Json;

namespace HearingBI.DTO
{
    public class HardwareDTO
    {
        public string ModuleId;
        public string Id;
        public string Name;
        public string Serial;
        public DateTime? CalibrationTime;
        public List<string> Transducers;
    }

    public class HardwarePacketDTO : BinaryPacketHeader
    {
        public byte[] HardwareDTO;
    }
}

namespace HearingBI
{
    public static class HBIHardwareData
    {
        private static readonly Dictionary<string, HardwareDTO> s_cache = new Dictionary<string, HardwareDTO>();

        public static HardwareDTO MakeHardwareDTO(ModuleId moduleId, string id, string name, string serial, DateTime? calibrationTime = null)
        {
            return new HardwareDTO { ModuleId = moduleId.ToString(), Id = id, Name = name, Serial = serial, CalibrationTime = calibrationTime };
        }

        public static HardwareDTO MakeHardwareDTO(ModuleId moduleId, IHardware hardware, IList<ITransducer> transducers)
        {
            var dto = MakeHardwareDTO(moduleId, hardware.Id, hardware.Name, hardware.Device?.Serial);
            dto.Transducers = transducers?.Select(t => t.Id).ToList();
            return dto;
        }

        public static HardwareDTO MakeHardwareDTO(ModuleId moduleId, IHardware hardware, IRemHitCalibration calibration)
        {
            var dto = MakeHardwareDTO(moduleId, hardware.Id, hardware.Name, hardware.Device?.Serial);
            dto.CalibrationTime = calibration?.Calibration?.Keys
                .SelectMany(ear => Enum.GetValues(typeof(RemHitCalibrationType)).Cast<RemHitCalibrationType>()
                    .Select(type => calibration.GetCalibrationTime(ear, type)))
                .Where(t => t.HasValue).DefaultIfEmpty().Max();
            return dto;
        }

        /// <summary>
        /// Caches the description; an entry already cached for the same module and device is kept
        /// unless forced.
        /// </summary>
        public static void CacheHardwareDTO(HardwareDTO dto, bool force = false)
        {
            if (dto == null)
                return;
            lock (s_cache)
            {
                string key = dto.ModuleId + "/" + dto.Id + "/" + dto.Serial;
                if (force || !s_cache.ContainsKey(key))
                    s_cache[key] = dto;
            }
        }

        /// <summary>
        /// One packet per cached description (its JSON as data); the cache is emptied. Null when
        /// nothing is cached.
        /// </summary>
        public static IList<HBIControl.BinaryPacket> CreateDataPackets()
        {
            lock (s_cache)
            {
                if (s_cache.Count == 0)
                    return null;
                var packets = s_cache.Values.Select(dto => new HBIControl.BinaryPacket
                {
                    DataType = DataTypes.Hardware,
                    Data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dto))
                }).ToList();
                s_cache.Clear();
                return packets;
            }
        }
    }
}
