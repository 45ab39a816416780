/*
 * Maps types to and from names for Json.NET, so session, client and journal objects are written
 * under their interface names and read back as the concrete types the database supplies. On write,
 * BindToName replaces any implementation of ISession, IClient or IJournal with that interface's
 * name. On read, BindToType turns those names back into the configured types and checks every
 * other name against the data sets' allowlist.
 */
using System;
using Common.Data.Common;
using Common.Interfaces.Data;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json.Serialization;

namespace Common.Data.Helpers
{
    public class SessionSerializationBinder : ISerializationBinder
    {
        private readonly IDatabase m_database;
        
        private Type SessionType { get; }
        private Type ClientType { get; }
        private Type JournalType { get; }

        public SessionSerializationBinder()
        {
            // If no database is registered, all three types stay null, so interface names fall
            // through to the general lookup in BindToType.
            m_database = SeldavexServiceProvider.ResolveOrDefault<IDatabase>();
            if (m_database != null)
            {
                SessionType = m_database.SessionType;
                ClientType = m_database.ClientType;
                JournalType = m_database.JournalType;
            }
        }

        /// <summary>
        /// If journalType is left null, journal names are resolved like any other type.
        /// </summary>
        public SessionSerializationBinder(Type sessionType, Type clientType, Type journalType = null)
        {
            SessionType = sessionType;
            ClientType = clientType;
            JournalType = journalType;
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            // StartsWith lets a short assembly name match the full display name that BindToName
            // writes.
            if (SessionType != null && typeName == typeof(ISession).FullName && typeof(ISession).Assembly.FullName.StartsWith(assemblyName))
            {
                return SessionType;
            }
            if (ClientType != null && typeName == typeof(IClient).FullName && typeof(IClient).Assembly.FullName.StartsWith(assemblyName))
            {
                return ClientType;
            }
            if (JournalType != null && typeName == typeof(IJournal).FullName && typeof(IJournal).Assembly.FullName.StartsWith(assemblyName))
            {
                return JournalType;
            }

            // Any other name passes only as a type that the data sets' allowlist admits.
            var type = Type.GetType(typeName + "," + assemblyName);
            // A name that resolves to no type returns null here rather than throwing.
            return type == null || BaseDataSet.IsPermittedType(type) ? type : throw new Newtonsoft.Json.JsonSerializationException($"Type '{typeName}' is not allowed in session data.");
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            // A type implementing several of these interfaces is written under the first match, in
            // the order ISession, IClient, IJournal.
            if (typeof(ISession).IsAssignableFrom(serializedType))
            {
                assemblyName = typeof(ISession).Assembly.FullName;
                typeName = typeof(ISession).FullName;
            }
            else if (typeof(IClient).IsAssignableFrom(serializedType))
            {
                assemblyName = typeof(IClient).Assembly.FullName;
                typeName = typeof(IClient).FullName;
            }
            else if (typeof(IJournal).IsAssignableFrom(serializedType))
            {
                assemblyName = typeof(IJournal).Assembly.FullName;
                typeName = typeof(IJournal).FullName;
            }
            else
            {
                assemblyName = serializedType.Assembly.FullName;
                typeName = serializedType.FullName;
            }
        }
    }
}
