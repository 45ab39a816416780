/*
 * In-memory session that is never stored: Save and Load always return false and DatabaseId is null
 * and left out of JSON.
 */
using System;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Common
{
    [JsonObject]
    public class SimpleSession : BaseSession
    {
        private Guid m_guid;

        public SimpleSession()
        {
            // Each instance gets a fresh Guid; only the module constructor also sets CreationDate.
            m_guid = Guid.NewGuid();
        }

        public SimpleSession(ModuleId moduleId, Earside earside, IClient client = null)
            : base(moduleId, earside, client)
        {
            m_guid = Guid.NewGuid();
            CreationDate = DateTime.Now;
        }

        public override Guid Guid { get => m_guid; protected set => m_guid = value; }

        [JsonIgnore]
        public override object DatabaseId => null;

        public override bool Save(bool asNew = false)
        {
            return false;
        }

        protected override bool Load()
        {
            return false;
        }

        public override object Clone()
        {
            // Built through the module constructor, which gives the copy its own Guid, before
            // CloneTo copies this session's state onto it.
            var session = new SimpleSession(ModuleId, Earside, m_client);
            CloneTo(session);
            return session;
        }
    }
}
