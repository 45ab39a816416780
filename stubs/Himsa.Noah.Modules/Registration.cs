// Stand-in for the Noah module registration (Himsa.Noah.Modules), outside code no registry
// serves: a module registers under its manufacturer and module ids before it may connect. The
// registrations are kept as files in the host's folder (HostStore), which must exist.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Himsa.Noah.Modules
{
    public class RegistrationData : IDisposable
    {
        public string ModuleName { get; set; }
        public int ModuleCategory { get; set; }
        public string ExePath { get; set; }
        public short ManufacturerId { get; set; }
        public short ManufacturerModuleId { get; set; }
        public string ButtonDLLPath { get; set; }
        public string HelpPath { get; set; }
        public string PrintHandler { get; set; }
        public bool Show { get; set; }
        public string Version { get; set; }
        public List<Registration.Protocol> Protocols { get; set; }
        public List<Registration.DataType> ActionMake { get; set; }
        public List<Registration.DataType> ActionShow { get; set; }
        public string IMCServer { get; set; }
        public string UninstallCmd { get; set; }

        public void Dispose()
        {
        }
    }

    public class Registration : IDisposable
    {
        public class Protocol
        {
            public int Code { get; set; }
            public List<DataType> DataTypes { get; set; }
        }

        public class DataType
        {
            public short DataTypeCode { get; set; }
            public short DataFmtStd { get; set; }
        }

        public Registration() => HostStore.CheckInstalled();

        /// <summary>False when the module is registered already.</summary>
        public bool RegisterModule(RegistrationData data)
        {
            var file = HostStore.RegistrationFile(data.ManufacturerId << 16 | data.ManufacturerModuleId);
            lock (HostStore.Lock)
            {
                if (File.Exists(file))
                    return false;
                using (var stream = File.Create(file))
                    new XmlSerializer(typeof(RegistrationData)).Serialize(stream, data);
                return true;
            }
        }

        public void UnRegisterModule(short manufacturerId, short moduleId)
        {
            lock (HostStore.Lock)
                File.Delete(HostStore.RegistrationFile(manufacturerId << 16 | moduleId));
        }

        public void Dispose()
        {
        }
    }
}
