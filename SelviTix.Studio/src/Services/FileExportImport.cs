/*
 * Moves test sessions between the program and files, choosing the format from the path: Noah XML
 * when a ".noah" inner extension precedes ".xml", a plain-text audiogram summary for ".txt" or
 * ".cvs", JSON wrapped as XML for other ".xml" paths, and JSON otherwise. The parameterless dialog
 * overloads only obtain a path and then call the path-based Save or Load. Saving keeps only
 * sessions with data. JSON and XML saves wrap those sessions and an optional journal in the
 * private StoredData holder. Loading reads that holder back, hands each session to the resolved
 * IModuleController and copies the journal into DatabaseManager.Journal, retrying the file as Noah
 * XML when deserialization fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Microsoft.Win32;
using Newtonsoft.Json;
using NoahData;

namespace SelviTix.Studio.Services
{
    public class FileExportImport : IFileExportImport
    {
        /// <summary>
        /// Used by both the save and open dialogs; Save appends a text option and Load appends an
        /// all-files option.
        /// </summary>
        public string DefaultFilter => "JSON (*.json)|*.json";

        public string DefaultExtension => ".json";

        public bool Save(IList<ISession> sessions, IJournal journal = null)
        {
            var filter = DefaultFilter;
            // A null list means every database session; only sessions with HasData are kept, and
            // ToList fixes the set before the dialog opens.
            sessions = (sessions?.Where(s => s.HasData) ?? Common.Data.Common.DatabaseManager.Sessions?.Where(s => s.HasData)).ToList();
            var audSession = sessions.FirstOrDefault(s => s.ModuleId == ModuleId.Aud);
            // The text option is offered only with an Aud session, because SaveTextFile writes
            // nothing but audiometry data.
            if (audSession != null && audSession.HasData)
            {
                filter += "|Text (*.txt)|*.txt";
            }
            var saveDialog = new SaveFileDialog
            {
                DefaultExt = DefaultExtension,
                Filter = filter
            };
            // The path-based save runs only when the user confirms the dialog.
            return saveDialog.ShowDialog() == true && Save(saveDialog.FileName, sessions, journal);
        }
        /// <summary>
        /// Reads the inner extension to pick a Noah format: "a.noah2.xml" gives ".noah2", splitting
        /// on ".noah" leaves ["2"], so ToNoahFormat(false) is used; "a.noahx.xml" does the same
        /// through the 'x' test, while "a.noah.xml" splits to nothing and takes the default.
        /// </summary>
        private short? DetectNoahFormat(ModuleId moduleId, string path)
        {
            var parts = Path.GetExtension(Path.GetFileNameWithoutExtension(path)).ToLower().Split(new[] { ".noah" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 0)
            {
                if (parts[0] == "2" || parts[0].ToLower().Contains('x'))
                    return moduleId.ToNoahFormat(false);
            }
            return moduleId.ToNoahFormat();
        }
        /// <summary>
        /// Concatenates one XML chunk per session that has data and writes them to a single file;
        /// it throws instead of returning false when no session could be converted.
        /// </summary>
        private bool SaveToNoahXmlFile(string path, IEnumerable<ISession> sessions)
        {
            Stream content = null;
            foreach (var session in sessions)
            {
                if (session.HasData)
                {
                    Stream xml = null;
                    var format = DetectNoahFormat(session.ModuleId, path);
                    try
                    {
                        // The third argument tells the converter whether an earlier chunk is
                        // already in the output; any conversion exception is swallowed, so that
                        // session is simply left out.
                        xml = DataSetConverter.ConvertToXML(session, format, content!=null);
                    }
                    catch
                    {
                    }
                    if (xml != null)
                    {
                        if (content != null)
                        {
                            // Later chunks are appended after a newline separator onto the first
                            // chunk's stream.
                            content.Append("\n");
                            content.Append(xml);
                        }
                        else
                        {
                            content = xml;
                        }
                    }
                }
            }
            if (content != null)
            {
                using (var fileStream = File.Create(path))
                {
                    // The combined stream is rewound before copying, because appending leaves its
                    // position at the end.
                    content.Position = 0;
                    content.CopyTo(fileStream);
                }
                return true;
            }
            else
            {
                throw new Exception("Data cannot be saved to XML");
            }
        }
        /// <summary>
        /// The order of checks sets the priority: Noah XML before session filtering, then text,
        /// then XML-wrapped JSON, then plain JSON for every other extension.
        /// </summary>
        public bool Save(string path, IList<ISession> sessions, IJournal journal = null)
        {
            if (path == null) { return false; }
            FileHelper.CreateDirectory(Path.GetDirectoryName(path), false);
            var ext = Path.GetExtension(path);
            if (ext.EqualsNoCase(".xml") && Path.GetExtension(Path.GetFileNameWithoutExtension(path)).IndexOf(".noah", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                return SaveToNoahXmlFile(path, sessions);
            }
            sessions = (sessions?.Where(s => s.HasData) ?? Common.Data.Common.DatabaseManager.Sessions?.Where(s => s.HasData)).ToList();
            // ".cvs" is routed to the same text writer as ".txt".
            if (ext.EqualsNoCase(".txt") || ext.EqualsNoCase(".cvs"))
            {
                return SaveTextFile(path, sessions);
            }
            var data = new StoredData { Sessions = sessions };
            // The journal is stored only when it reports new data; otherwise the file holds
            // sessions alone.
            if (journal != null && journal.HasNewData)
            {
                data.Journal = new JournalData(journal);
            }
            // Plain ".xml" paths get the same data under a "Root" element, which Load later omits
            // with omitRootObject.
            if (Path.GetExtension(path).ToLower() == ".xml")
                return JsonTools.SaveXml(data, path, "Root", SessionSerializerHelper.SerializerSettings, JsonTools.Flags.FirstClass);
            return JsonTools.Save(data, path, SessionSerializerHelper.GetSerializer(), JsonTools.Flags.FirstClass);
        }
        /// <summary>
        /// Writes a header, then three blocks from the first Aud session: tone-audiometry curves
        /// with their points, one SRT line per curve, and one WR line per curve. It returns false
        /// when there is no Aud session.
        /// </summary>
        public bool SaveTextFile(string path, IList<ISession> sessions)
        {
            if (path == null) { return false; }
            FileHelper.CreateDirectory(Path.GetDirectoryName(path), false);
            using (var writer = new StreamWriter(path))
            {
                // WriteLine adds its own line break after the embedded "\n", so each header line
                // is followed by a blank line.
                writer.WriteLine("Version 1.1\n");
                writer.WriteLine("Audiometry [Audiogram]\n");
                var session = sessions?.FirstOrDefault(s => s.ModuleId == ModuleId.Aud);
                if (session == null)
                {
                    return false;
                }
                {
                    var audSettings = SuiteProps.GetSetting<AudSettings>().AudiometryGeneralSettings;
                    var dataSets = session.Where(s => s.TestId == Common.Interfaces.Enums.TestId.ToneAudiometry);
                    foreach (var dataSet in dataSets)
                    {
                        if (dataSet is AudiometryDataSet audiogram)
                        {
                            foreach (var curve in audiogram)
                            {
                                string text;
                                // UCL and MCL curves get fixed labels; every other curve is
                                // labelled by transducer, with Insert, an unlisted type or a
                                // missing transducer all giving "Air Conduction".
                                switch (curve.ThresholdType)
                                {
                                    case ThresholdType.UCL:
                                        text = "Uncomfortable level";
                                        break;
                                    case ThresholdType.MCL:
                                        text = "Most comfortable level";
                                        break;
                                    default:
                                        switch (curve.TransducerData?.Transducer?.Type)
                                        {
                                            case TransducerType.Insert:
                                                text = "Air Conduction";
                                                break;
                                            case TransducerType.BC:
                                                text = "Bone Conduction";
                                                break;
                                            case TransducerType.FF:
                                                text = "Free Field";
                                                break;
                                            default:
                                                text = "Air Conduction";
                                                break;
                                        }
                                        // PTA, AI and SII are added only for threshold curves.
                                        // Values are truncated by the int casts: a PTA of 23.7
                                        // prints "PTA=23", and an AI of 0.456 prints "AI=45%".
                                        if (curve.ThresholdType.IsThreshold())
                                        {
                                            var pta = Common.Data.Helpers.Calc.PTACalculator.Calculate(audSettings.PTAFrequencies, curve);
                                            if (pta != null)
                                            {
                                                text += $", PTA={(int)pta.Value}";
                                            }
                                            // With no transducer the comparison yields null, which
                                            // is not false, so AI and SII are skipped. They are
                                            // also skipped for bone conduction and for HL audio
                                            // mode.
                                            if (curve.TransducerData?.Transducer?.Type.IsBC() == false && !curve.AudioMode.IsHL())
                                            {
                                                var ai = AICalculator.CalculateAI(curve);
                                                if (ai != null)
                                                {
                                                    text += $", AI={(int)(ai.Value * 100)}%";
                                                }
                                                var sii = SIICalculator.CalculateSII(curve);
                                                if (sii != null)
                                                    text += $", SII={(int)(sii.Value * 100)}%";
                                            }
                                        }
                                        break;
                                }
                                // Produces lines such as "Air Conduction, PTA=23, Left Ear", with
                                // the Earside value as written by its ToString.
                                text += $", {curve.Earside} Ear";
                                writer.WriteLine(text);
                                foreach (var point in curve)
                                {
                                    // Frequency and truncated level are right-aligned in four
                                    // columns. An unmasked valid point at 1000 Hz and 25.5 dB
                                    // prints "1000,   25,     , R".
                                    text = $"{point.Frequency,4:D}, {(int)point.Level,4:D}, ";
                                    // A masked point is expected to carry a masking level;
                                    // unmasked points keep the column width with blanks.
                                    text += point.IsMasked ? $"{(int)point.MaskingLevel!.Value,4:D}, " : "    , ";
                                    switch (point.Status)
                                    {
                                        case AudStatus.NoResponse: text += "NR"; break;
                                        case AudStatus.NotTested: text += "DNT"; break;
                                        // NotTested and DidNotTest share the code "DNT".
                                        case AudStatus.DidNotTest: text += "DNT"; break;
                                        case AudStatus.CouldNotTest: text += "CNT"; break;
                                        case AudStatus.Valid:
                                        // Valid and any status not listed above are written as a
                                        // response, "R".
                                        default: text += "R"; break;
                                    }
                                    writer.WriteLine(text);
                                }
                                writer.WriteLine("");
                            }
                        }
                    }
                }
                {
                    var srtSettings = SuiteProps.GetSetting<AudSettings>().SpeechRecognitionSettings;
                    var dataSets = session.Where(s => s.TestId == Common.Interfaces.Enums.TestId.SpeechRecognition);
                    // One calculator serves all SRT curves: assigning CurveData makes Level and
                    // Status refer to that curve, and the using block disposes it after the last
                    // one.
                    using (var srtCalc = new SrtCalculator(srtSettings.SrtCalcualtionMethod, null))
                    {
                        foreach (var dataSet in dataSets)
                        {
                            if (dataSet is SpeechRecognitionDataSet srt)
                            {
                                foreach (var curve in srt)
                                {
                                    srtCalc.CurveData = curve;
                                    // Curves without a computable SRT level produce no line at
                                    // all.
                                    if (srtCalc.Level != null)
                                    {
                                        var text = $"SRT {curve.Earside}, {(int)srtCalc.Level.Value}dB";
                                        if (srtCalc.Status.IsInvalid())
                                        {
                                            text += $", {EnumLocalizationConverter.Convert(srtCalc.Status, "short")}";
                                        }
                                        writer.WriteLine(text);
                                    }
                                }
                            }
                        }
                    }
                }
                {
                    var wrSettings = SuiteProps.GetSetting<AudSettings>().WordRecognitionSettings;
                    var dataSets = session.Where(s => s.TestId == Common.Interfaces.Enums.TestId.WordRecognition);
                    // Unlike SRT, every WR curve gets a line: score and level when both exist,
                    // otherwise the short status text if invalid, otherwise just the aided/unaided
                    // label and ear.
                    using (var wrCalc = new WrCalculator(wrSettings.WrCalcualtionMethod, wrSettings.WrCalculationScore, null))
                    {
                        foreach (var dataSet in dataSets)
                        {
                            if (dataSet is WordRecognitionDataSet wr)
                            {
                                foreach (var curve in wr)
                                {
                                    wrCalc.CurveData = curve;
                                    var text = $"WR {(curve.IsAided ? "Aided" :"Unaided")} {curve.Earside}";
                                    if (wrCalc.Score != null && wrCalc.Level != null)
                                    {
                                        text += $", {(int)wrCalc.Score.Value}% at {(int)wrCalc.Level.Value}dB";
                                    }
                                    else if (wrCalc.Status.IsInvalid())
                                    {
                                        text += $", {EnumLocalizationConverter.Convert(wrCalc.Status, "short")}";
                                    }
                                    writer.WriteLine(text);
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// For each defined module with an existing session and at least one imported data set of
        /// that module, the existing session is cleared and a clone of it receives the imported
        /// sets. The clone is stamped with the action's dates and sent to the module controller. It
        /// returns true if any module was updated.
        /// </summary>
        private bool SetNoahSessions(NoahXMLClass action, IEnumerable<ISession> sessions)
        {
            var any = false;
            foreach (var moduleId in Enum.GetValues(typeof(ModuleId)).Cast<ModuleId>().Where(id => id != ModuleId.Undefined))
            {
                var session = sessions.FirstOrDefault(s => s.ModuleId == moduleId);
                if (session != null)
                {
                    // Callers set DataSets before calling, so the null-forgiving access relies on
                    // that.
                    var dataSets = action.DataSets!.Where(d => d.TestId.ToModuleId() == moduleId);
                    if (dataSets != null && dataSets.Any())
                    {
                        session.Clear();
                        session = (ISession)((ICloneable)session).Clone();
                        foreach (var dataSet in dataSets)
                        {
                            session.Add(dataSet);
                        }
                        session.HasNewData = true;
                        // The last-modified date is preferred, then the action date, then the
                        // current time; the whole-file fallback supplies no dates, so its sessions
                        // get the current time.
                        session.CreationDate = action.LastModifiedDate ?? action.ActionDate ?? DateTime.Now;
                        SuiteProps.Resolve<IModuleController>()?.UpdateSession(session);
                        any = true;
                    }
                }
            }
            return any;
        }
        /// <summary>
        /// Tries a per-action parse first. Any exception there falls through to parsing the whole
        /// file in one pass. An empty parse or no applied action returns false without reaching
        /// that fallback.
        /// </summary>
        private bool LoadFromNoahXmlFile(string path, IEnumerable<ISession> sessions)
        {
            try
            {
                var any = false;
                var cols = XmlParserForNoahData(path);
                if (cols == null || !cols.Any()) return false;
                foreach (var col in cols)
                {
                    // Each action's PublicData text is converted on its own, so one action's data
                    // sets never mix with another's.
                    col.DataSets = DataSetConverter.LoadFromXML(col.PublicData);
                    if (col.DataSets != null && SetNoahSessions(col, sessions))
                    {
                        any = true;
                    }
                }
                return any;
            }
            catch (Exception)
            {
            }
            // The fallback hands the raw file stream to the converter and wraps the result without
            // dates.
            IEnumerable<IDataSet>? dataSets = null;
            using (var file = File.Open(path, FileMode.Open))
            {
                dataSets = DataSetConverter.LoadFromXML(file);
            }
            if (dataSets == null) return false;
            return SetNoahSessions(new NoahXMLClass { DataSets = dataSets }, sessions);
        }
        /// <summary>
        /// Parse the noah xml to create the list of NoahXMLClass, one NoahXMLClass per publicData. 
        /// extract the action date and publicD_data strings only from the xml
        /// </summary>
        /// <param name="path">noah file to read</param>
        private IEnumerable<NoahXMLClass> XmlParserForNoahData(string path)
        {
            /*
             * Exported files can come in various forms depending on manual edits,
             * so DataSetConverter cannot always parse the whole file directly.
             */
            List<NoahXMLClass>? result = null;
            // The whole file is read as text so it can be rewritten before XML parsing.
            var xml = File.ReadAllText(path);
            var root = true;
#pragma warning disable CA1031 // Do not catch general exception types
            try
#pragma warning restore CA1031 // Do not catch general exception types
            {
                // Namespace stripping parses the text, so a file that is not one well-formed
                // element fails here.
                xml = RemoveAllNamespaces(xml);
            }
            catch (Exception e) when (e.HResult == -2146232000)
            {
                // The failing text is treated as several top-level fragments. Every XML
                // declaration is removed, since one is not allowed inside an element, the rest is
                // wrapped in a synthetic Root and parsed again, and root=false records this
                // layout.
                xml = Regex.Replace(xml, @"<\?xml(.+?)\?>", string.Empty);
                xml = "<Root>" + xml + "</Root>";
                xml = RemoveAllNamespaces(xml);
                root = false;
            }
            // After stripping, element names are local only, so "Actions", "PublicData" and the
            // date elements match whatever namespace they had.
            var document = XDocument.Parse(xml);
            if (root)
            {
                var actions = document.Descendants("Actions");
                if (actions == null)
                {
                    return null;
                }
                foreach (var act in actions)
                {
                    // Every child of an Actions element is treated as an action. Only one with
                    // exactly one PublicData element that has a first child node contributes an
                    // entry, and that node's serialized text becomes its data.
                    foreach (var action in act.Elements())
                    {
                        try
                        {
                            var publicData = action.Elements("PublicData")?.SingleOrDefault()?.FirstNode;
                            if (publicData != null)
                            {
                                if (result == null) { result = new(); }
                                // DateTime.Parse throws on a missing date, and SingleOrDefault
                                // throws on a repeated element; the catch below drops only that
                                // action.
                                result.Add(new NoahXMLClass { ActionDate = DateTime.Parse(action.Elements("ActionDate")?.SingleOrDefault()?.Value), LastModifiedDate = DateTime.Parse(action.Elements("LastModifiedDate")?.SingleOrDefault()?.Value), PublicData = publicData.ToString() });
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            else
            {
                // In the fragment layout every top-level node becomes an entry dated today, since
                // no action dates are available.
                for (XNode node = document.Root.FirstNode; node != null; node = node.NextNode)
                {
                    if (result == null)
                    {
                        result = new();
                    }
                    result.Add(new NoahXMLClass { ActionDate = DateTime.Today, LastModifiedDate = DateTime.Today, PublicData = node.ToString() });
                }
            }
            if (result == null)
            {
                return null;
            }
            // Ascending by LastModifiedDate, so sessions are updated oldest action first.
            return result.OrderBy(a => a.LastModifiedDate);
        }
        public bool Load(string path, IList<ISession> sessions)
        {
            // A missing file fails at once; a null session list falls back to the module
            // controller's sessions.
            if (!File.Exists(path)) { return false; }
            if (sessions == null) { sessions = SuiteProps.Resolve<IModuleController>()?.Sessions; }
            if (Path.GetExtension(path).EqualsNoCase(".xml") && Path.GetExtension(Path.GetFileNameWithoutExtension(path)).IndexOf(".noah") != -1)
            {
                return LoadFromNoahXmlFile(path, sessions);
            }
            var storedData = new StoredData();
            // ".xml" files are read as XML-wrapped JSON with the "Root" element that Save writes
            // left out; everything else is read as JSON.
            var isOk = Path.GetExtension(path).ToLower() == ".xml"
                       ? JsonTools.LoadXml(storedData, path, omitRootObject: true, SessionSerializerHelper.SerializerSettings, flags: JsonTools.Flags.ReadOnly)
                       : JsonTools.Load(storedData, path, SessionSerializerHelper.GetSerializer(), flags: JsonTools.Flags.ReadOnly);
            if (!isOk)
            {
                // Content that does not deserialize is tried as Noah XML, so a Noah file without
                // ".noah" in its name can still be loaded.
                return LoadFromNoahXmlFile(path, sessions);
            }
            var moduleController = SuiteProps.Resolve<IModuleController>();
            if (storedData.Sessions != null)
            {
                // Loaded sessions are marked new and handed to the module controller; the sessions
                // argument is not used on this path.
                foreach (var session in storedData.Sessions)
                {
                    session.HasNewData = true;
                    moduleController?.UpdateSession(session);
                }
            }
            // The journal, when stored, is copied into the database journal.
            storedData.Journal?.CopyTo((IJournalData)Common.Data.Common.DatabaseManager.Journal);
            return true;
        }

        public bool Load(IList<ISession> sessions)
        {
            // Current data is saved before the dialog opens; if that save fails, nothing is
            // loaded.
            if (!Common.Data.Common.DatabaseManager.Save())
            {
                return false;
            }
            var openDialog = new OpenFileDialog
            {
                DefaultExt = DefaultExtension,
                Filter = DefaultFilter + "|(*.*)|*.*",
                CheckFileExists = true
            };
            return openDialog.ShowDialog() == true && Load(openDialog.FileName, sessions);
        }
        private static string RemoveAllNamespaces(string xml)
        {
            // Parses and reserializes the text; a parse exception reaches XmlParserForNoahData's
            // filtered catch.
            return RemoveAllNamespaces(XElement.Parse(xml)).ToString();
        }
        //Core recursion function
        private static XElement RemoveAllNamespaces(XElement xmlDocument)
        {
            if (!xmlDocument.HasElements)
            {
                var xElement = new XElement(xmlDocument.Name.LocalName);
                xElement.Value = xmlDocument.Value;

                foreach (var attribute in xmlDocument.Attributes())
                    xElement.Add(attribute);
                return xElement;
            }
            return new XElement(xmlDocument.Name.LocalName, xmlDocument.Elements().Select(el => RemoveAllNamespaces(el)));
        }
        /// <summary>
        /// Root object of JSON and XML files: the saved sessions and, when present, the journal.
        /// </summary>
        private class StoredData
        {
            public IList<ISession> Sessions { get; set; }
            public IJournalData Journal { get; set; }
        }
    }
}
