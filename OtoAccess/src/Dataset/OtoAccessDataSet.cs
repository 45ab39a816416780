/*
 * Converts between the app's sessions and journals and the test records of an Atlas session. For a
 * session, PopulateAction writes its DataSets as UTF-8 JSON bytes into the test named after the
 * session's description, creating that test with an ear-side code if needed. VROA sessions also
 * get a settings version. For a journal, the text goes into the session's first test. ParseAction
 * reverses this: journal tests give no data sets, Tinnitus tests without a settings version of at
 * least 2 become a legacy TinnitusDataSet, and every other test is read back from JSON.
 * GetModuleIdFromGUID turns a module guid into a ModuleId through ModuleList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OtoAccess.Common;
using System.Text;
using Common.Interfaces.Enums;
using Common.Data.Helpers;
using Common.Data.Tinnitus;
using Common.Interfaces.Data;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.Xml.Linq;

namespace OtoAccess.Dataset
{
    /// <summary>
    /// Stored as JSON text in a test's Settings; ParseAction reads Version to tell legacy Tinnitus
    /// data from JSON data sets.
    /// </summary>
    public class TestSettings
    {
        public int Version { get; set; }
    }

    internal class DataSetConverter
    {
        /// <summary>
        /// The keys are parsed as ModuleId names by GetModuleIdFromGUID, and the StudioJournal guid
        /// matches OtoAccessJournal.JournalGuid.
        /// </summary>
        internal static Dictionary<string, Guid> ModuleList = new Dictionary<string, Guid>
        {
            { "Aud", Guid.Parse("FAB204EE-4F52-4D9C-BEFF-C452E8A3F392") },
            { "Hit", Guid.Parse("A0AB6810-9B3A-4887-B869-B8841AF77EA7") },
            { "Imp", Guid.Parse("2B0A6A49-5B06-4E15-9F2D-AFC4E3F144C4") },
            { "Rem", Guid.Parse("C7293566-CE90-4D57-BB83-F1860704C13E") },
            { "Vo", Guid.Parse("3140A0C3-6F55-4976-86DC-AB2D9648DFC7") },
            { "VROA", Guid.Parse("803bef73-52fd-4a16-ba81-27b52cd2ebee") },
            { "Tinnitus", Guid.Parse("ECFAA1A6-8E29-4F2B-807D-C76BDE949D16") },
            { "StudioJournal", Guid.Parse("0A2CD282-B93D-4EEA-A431-5F664A4BABAC") },
            { "UNKNOWN", Guid.Parse("D0528386-9AB2-4CF7-A66D-95F602DFC40E") },
        };

        /// <summary>
        /// Serializes session.DataSets into the matching test of atlasSession, but does not save
        /// atlasSession itself.
        /// </summary>
        public static void PopulateAction(OtoAccess.Common.OtoAccessSession session, SELDAVEX.Common.DatabaseInterface.ISession atlasSession)
        {
            System.IO.Stream stream = null;
            XElement testSettings = null;
            TestSettings settings = null;

            // this function should populate out Atlas Server with whatever you are trying to save...
            // write directly to data...this is a COPY of the data and will not update if you change an 
            // element in datasets. it copies the data once and writes it to oto access database
            if (session.ModuleId != ModuleId.VROA)
            {
                stream = new System.IO.MemoryStream();
                // The writer is created with leaveOpen true so that disposing it leaves the
                // MemoryStream readable for the copy below.
                using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8, 8192, true))
                {
                    JsonTools.Save(session.DataSets, sw, SessionSerializerHelper.GetSerializer());
                    sw.Flush();
                }
            }
            else
            {
                // Only this branch sets settings, so only VROA tests get a Settings value written
                // below.
                settings = new TestSettings { Version = 2 }; //Vroa data version

                stream = new System.IO.MemoryStream();
                using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8, 8192, true))
                {
                    JsonTools.Save(session.DataSets, sw, SessionSerializerHelper.GetSerializer());
                    sw.Flush();
                }
            }

            // Tests are matched by name; if several share the description, only the first is
            // updated.
            var test = atlasSession.Tests.Where(x => x.Name == session.Description).FirstOrDefault();

            // We stored Json data, so store that
            if (stream != null)
            {
                try
                {
                    // A new test gets an ear-side code: Left 2, Right 3, Both 4, and 1 for any
                    // other value.
                    if (test == null)
                    {
                        test = atlasSession.GetInstance<SELDAVEX.Common.DatabaseInterface.ITest>();
                        test.Name = session.Description;
                        switch (session.Earside)
                        {
                            case Earside.Left:
                                test.EarSideId = 2;
                                break;
                            case Earside.Right:
                                test.EarSideId = 3;
                                break;
                            case Earside.Both:
                                test.EarSideId = 4;
                                break;
                            default:
                                test.EarSideId = 1;
                                break;
                        }
                    }

                    // The write left Position at the end, so it is reset before reading; a
                    // 5,000-byte JSON payload gives a 5,000-byte array. The length is cast to int
                    // for Read.
                    byte[] bytes = new byte[stream.Length];
                    stream.Position = 0;
                    stream.Read(bytes, 0, (int)stream.Length);
                    stream.Dispose();
                    test.Data = bytes;

                    // Tests of other modules keep whatever Settings they already had.
                    if (settings != null)
                    {
                        test.Settings = JsonTools.SaveText(settings);
                    }

                }
                catch (Exception e)
                {
                    ErrorLogger.Log("OtoAccess", e.ToString(), testSettings == null ? null : testSettings.ToString());
                    // The error is logged and then rethrown, so callers such as
                    // OtoAccessJournal.Save stop before saving.
                    throw;
                }
            }
        }

        public static void PopulateAction(OtoAccess.Common.OtoAccessJournal journal, SELDAVEX.Common.DatabaseInterface.ISession atlasSession)
        {
            // The method returns without writing when the text is null or the document has no
            // blocks, so an empty journal never replaces stored text.
            if (journal?.TextData == null || journal?.Document.Blocks.Count == 0) return;
            try
            {
                // The first test is used whatever its name; a new one is named StudioJournal,
                // which ParseAction then skips.
                var test = atlasSession.Tests.FirstOrDefault();
                if (test == null)
                {
                    test = atlasSession.GetInstance<SELDAVEX.Common.DatabaseInterface.ITest>();
                    test.Name = "StudioJournal";
                }
                test.Data = journal.TextData;
            }
            catch (Exception e)
            {
                ErrorLogger.Log("OtoAccess", e.ToString());
                throw;
            }
        }

        internal static ModuleId GetModuleIdFromGUID(Guid moduleGuid)
        {
            var modId = ModuleId.Undefined;

            // An unknown guid gives the default pair, whose Key is null.
            string moduleName = ModuleList.FirstOrDefault(x => x.Value == moduleGuid).Key;

            try
            {
                // When parsing fails, TryParse sets modId to the enum's default value, and that
                // value is what gets returned.
                Enum.TryParse(moduleName, out modId);
            } catch (Exception) { }

            return modId;
        }



        /// <summary>
        /// Any exception is logged and gives null, so callers must handle null as well as an empty
        /// list.
        /// </summary>
        public static IEnumerable<IDataSet> ParseAction(SELDAVEX.Common.DatabaseInterface.ITest test)
        {
            try
            {
                TestSettings settings = null;

                if (test.Settings != null)
                {
                    settings = new TestSettings();
                    // Settings that fail to load count as absent.
                    if (!JsonTools.LoadText(settings, test.Settings))
                    {
                        settings = null;
                    }
                }

                switch (test.Name)
                {
                    case "StudioJournal":
                        return new List<IDataSet>(); // => Noop
                    case "Tinnitus":
                        // A Tinnitus test with no Settings, or with Version 1, is passed through
                        // raw as LegacyData; with Version 2 it is read as JSON like other tests.
                        if (settings == null || settings.Version < 2)
                        {
                            return new List<IDataSet> { new TinnitusDataSet() { LegacyData = test.Data } };
                        }
                        else {
                            return MakeDataSets();
                        }
                    default:
                        {
                            return MakeDataSets();
                        }
                }

                // A local function is used so the Tinnitus branch and the default branch share the
                // same JSON read of test.Data.
                IEnumerable<IDataSet> MakeDataSets()
                {
                    var _dataSets = new List<IDataSet>();
                    using (var reader = StreamHelper.CreateStreamReader(new System.IO.MemoryStream(test.Data), false, 1024))
                    {
                        JsonTools.Load(_dataSets, reader, SessionSerializerHelper.GetSerializer());
                    }
                    return _dataSets;
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("OtoAccessData", e);

            }
            return null;
        }

    }
}
