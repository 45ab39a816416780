/*
 * Holds the HearingBI server path, key, entity id and sync switch as change-notifying properties;
 * DatabaseSettings creates one and keeps it as a hidden property. Strings start as null, the id at
 * 0 and sync off.
 */
using Common.Interfaces.Data;

namespace Common.Config.Suite
{
    public class HearingBISettings : Settings, IHBISettings
    {
        private string m_serverPath;
        private string m_apiKey;
        private int m_entityId;
        private bool m_syncActive;

        public string ServerPath { get => m_serverPath; set => SetProperty(value, ref m_serverPath); }
        public string APIKey { get => m_apiKey; set => SetProperty(value, ref m_apiKey); }
        public int EntityID { get => m_entityId; set => SetProperty(value, ref m_entityId); }
        public bool SyncActive { get => m_syncActive; set => SetProperty(value, ref m_syncActive); }
    }
}
