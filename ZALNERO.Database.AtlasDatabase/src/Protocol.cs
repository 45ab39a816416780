using System;
using SELDAVEX.Common.DatabaseInterface;

using SessionTable = ZALNERO.Atlas.Adapter.DataService.Session;

namespace ZALNERO.Database.AtlasDatabase
{
    /// <summary>
    /// The protocol a session row was made with: its application, module, name and settings.
    /// </summary>
    public class Protocol : EternalMarshalByRefObject, IProtocol
    {
        public Protocol(SessionTable session)
        {
            ApplicationId = session.ApplicationId ?? Guid.Empty;
            ModuleId = session.ModuleId ?? Guid.Empty;
            Name = session.Name;
            Settings = session.Settings.ToByteArrayUTF8();
        }

        public Guid ApplicationId { get; }

        public Guid ModuleId { get; }

        public string Name { get; }

        public byte[] Settings { get; }
    }
}
