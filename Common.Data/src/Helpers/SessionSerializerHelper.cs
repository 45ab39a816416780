/*
 * Holds one lazily built, shared set of Json.NET settings for sessions: string enums, transducer
 * ids, JPEG bitmaps at quality 90, two interface-to-class entries and a
 * SessionSerializationBinder. GetSerializer builds a new serializer from those settings on each
 * call, and AddConverter extends the shared converter list afterwards.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces;
using Common.Interfaces.JsonConverters;
using Common.SuiteTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Common.Data.Helpers
{
    public static class SessionSerializerHelper
    {
        private static JsonSerializerSettings m_serializerSettings;
        private static IList<JsonConverter> m_converters;

        public static JsonSerializer GetSerializer()
        {
            return JsonSerializer.Create(SerializerSettings);
        }

        public static JsonSerializerSettings SerializerSettings
        {
            get
            {
                if (m_serializerSettings is null)
                {
                    // Settings start with no converters; the shared list from Converters is
                    // assigned next, so settings and list refer to the same collection.
                    m_serializerSettings = JsonTools.DefaultSerializerSettings(JsonTools.Flags.None, Array.Empty<JsonConverter>());
                    m_serializerSettings.Converters = Converters;
                    m_serializerSettings.SerializationBinder = new SessionSerializationBinder();
                }

                return m_serializerSettings;
            }
        }

        public static IList<JsonConverter> Converters
        {
            get
            {
                if (m_converters is null)
                {
                    var list = new List<JsonConverter>();
                    list.Add(new StringEnumConverter());
                    list.Add(new TransducerIdConverter());
                    list.Add(new JpegConverter(90));
                    list.Add(new JsonTypeConverter((typeof(global::Common.Interfaces.Data.IClientData), typeof(global::Common.Data.Common.ClientData)),
                        (typeof(global::Common.Interfaces.Data.IJournalData), typeof(global::Common.Data.Common.JournalData))));
                    m_converters = list;
                }

                return m_converters;
            }
        }

        /// <summary>
        /// A converter already in the list is not added again. The list is shared, so an added
        /// converter applies to every serializer that GetSerializer creates afterwards.
        /// </summary>
        public static void AddConverter(JsonConverter converter)
        {
            if (!Converters.Contains(converter))
            {
                Converters.Add(converter);
                if (m_serializerSettings is not null)
                {
                    m_serializerSettings.Converters = Converters;
                }
            }
        }
    }
}
