/*
 * A print-layout text element that keeps rich text in an editable FlowDocument, persists it as RTF
 * through Text, and at print time builds a second document in which $-prefixed macros are replaced
 * with session, client, user, device and calibration values. Setting IsPrinting to true calls
 * MacroReplacement, which clones Document into DocumentPrint, walks its text runs and rewrites
 * each run that contains a known macro. MacroDictionary is read lazily from a resource set and
 * cached, and the private helpers format dates, ages, serials and calibration blocks for the
 * substitutions. Load creates the view and, outside printing, the settings view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Common.Config.Suite;
using Common.Config.TestSettings.Hit;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Tinnitus;
using Common.Interfaces.Access;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Resources;
using Common.Print.Views.Standard;
using Common.SuiteTools;
using Newtonsoft.Json;
using LocalizationResources = Common.Localization.Properties.Resources;

namespace Common.Print.ViewModels.Standard
{
   /// <summary>
   /// With opt-in serialization only members marked JsonProperty are written; in this class those
   /// are Text and IsTextScaleable.
   /// </summary>
   [JsonObject(MemberSerialization.OptIn)]
   public class PrintTextElementViewModel : PrintElementViewModel, IBindableRichTextBoxViewModel
   {
      #region Constants and Fields

      private const string MacroNotFoundString = "";

      /// <summary>
      /// Editable document bound to the editor; it keeps the raw macro text and is the source for
      /// Text and for the print copy.
      /// </summary>
      private readonly FlowDocument m_flowDocument = new FlowDocument();
      /// <summary>
      /// Print copy rebuilt by each MacroReplacement call; macros are expanded only here, so the
      /// editable document is never rewritten.
      /// </summary>
      private readonly FlowDocument m_flowDocumentPrint = new FlowDocument();
      /// <summary>
      /// Loaded on first need inside MacroReplacement via ??= and then reused for the life of this
      /// instance.
      /// </summary>
      private PrintSettings m_printSettings;
      private bool m_isTextScaleable = true;
      /// <summary>
      /// Cache behind MacroDictionary; null until the property is first read.
      /// </summary>
      private IDictionary<string, string> m_macros;
      private bool m_isTextFormattingPopupOpen;

      #endregion

      #region Constructor (s)

      /// <summary>
      /// Sets the default display name, group and enables the text tool bar for this element.
      /// </summary>
      public PrintTextElementViewModel()
      {
         Name = PrintModuleResources.CommonTextHeader;
         GroupId = "General";
         HasTextTools = true;
      }

      #endregion

      #region Overrides

      public override double? DefaultWidth => 300;
      public override double? DefaultHeight => 70;

      public override bool IsPrinting
      {
         get => base.IsPrinting;
         set
         {
            // Returning early on an unchanged value keeps repeated assignments from re-running the
            // whole macro expansion.
            if (IsPrinting == value)
            {
               return;
            }

            base.IsPrinting = value;

            // Only the change to true expands macros; switching back to false leaves DocumentPrint
            // as it was.
            if (value)
            {
               MacroReplacement();
            }
         }
      }

      public Command EditingCommandButtonClick { get; private set; }

      public override IClient Client
      {
         // The getter ignores the stored base value and returns the client of the first session
         // that has one, or null when Sessions is null or no session has a client; the setter
         // still writes to the base.
         get => Sessions?.Where(x => x.Client != null).Select(x => x.Client).FirstOrDefault();
         set => base.Client = value;
      }

      public override IUser User
      {
         get => base.User;
         set => base.User = value;
      }

      public override IList<ISession> Sessions
      {
         get => base.Sessions;
         set => base.Sessions = value;
      }

      #endregion

      #region Properties

      [JsonProperty]
      public virtual string Text
      {
         // Serializes the whole document to RTF bytes and decodes them with Encoding.Default, the
         // same encoding the setter uses, so a value read here loads back unchanged. A document
         // with no plain text yields null rather than an empty RTF body.
         get
         {
            var range = new TextRange(Document.ContentStart, Document.ContentEnd);
            if (string.IsNullOrEmpty(range.Text))
            {
               return null;
            }

            using var memoryStream = new MemoryStream();
            range.Save(memoryStream, DataFormats.Rtf);
            return Encoding.Default.GetString(memoryStream.ToArray());
         }
         set
         {
            // Null, empty or whitespace input clears all blocks; any other value is expected to be
            // RTF and replaces the entire document content.
            if (!string.IsNullOrWhiteSpace(value))
            {
               using var memoryStream = new MemoryStream(Encoding.Default.GetBytes(value));
               var range = new TextRange(Document.ContentStart, Document.ContentEnd);
               range.Load(memoryStream, DataFormats.Rtf);
            }
            else
            {
               Document.Blocks.Clear();
            }

            // Raised in both branches, so clearing the text also notifies bindings.
            OnPropertyChanged(nameof(Text));
         }
      }

      public bool IsTextFormattingPopupOpen
      {
         get => m_isTextFormattingPopupOpen;
         set => SetProperty(value, ref m_isTextFormattingPopupOpen, nameof(IsTextFormattingPopupOpen));
      }

      public FlowDocument Document => m_flowDocument;
      public FlowDocument DocumentPrint => m_flowDocumentPrint;

      /// <summary>
      /// Any edit in the bound rich text box flags the element as having unsaved data.
      /// </summary>
      Action IBindableRichTextBoxViewModel.TextChanged => () => HasUnsavedData = true;

      /// <summary>
      ///    Indicates whether the text should be scaled along with
      ///    the resize of the text element or keep its original size.
      /// </summary>
      [JsonProperty]
      public bool IsTextScaleable
      {
         get => m_isTextScaleable;
         set => SetProperty(value, ref m_isTextScaleable, nameof(IsTextScaleable));
      }

      #endregion

      public override bool Load(bool printing)
      {
         // The base load runs first; the view is recreated on every call, while the settings view
         // is built once and only when not printing. The method returns true in every case.
         base.Load(printing);

         Content = new PrintTextElementView(this);

         if (!printing && SettingsView == null)
         {
            SettingsView = new TextElementSettingsView(this);
         }

         return true;
      }

      /// <summary>
      /// Null or default(DateTime) gives an empty string; otherwise the current culture's short
      /// time pattern is used.
      /// </summary>
      private static string FormatTime(DateTime? time) => time is { } notNullTime && notNullTime != default
                                                             ? notNullTime.ToString("t")
                                                             : string.Empty;

      /// <summary>
      /// Formats as zero-padded hours and minutes, e.g. 9 h 5 min gives "09:05". A zero TimeSpan
      /// counts as default, so a session created exactly at midnight shows no time.
      /// </summary>
      private static string FormatTime(TimeSpan? time) => time is { } notNullTime && notNullTime != default
                                                             ? notNullTime.ToString(@"hh\:mm")
                                                             : string.Empty;

      /// <summary>
      /// Null or default(DateTime) gives an empty string; otherwise the current culture's short
      /// date pattern.
      /// </summary>
      private static string FormatDate(DateTime? date) => date is { } notNullDate && notNullDate != default
                                                            ? notNullDate.ToString("d")
                                                            : string.Empty;

      public void MacroReplacement()
      {
         // Clearing first is required because DeepCloneDocument appends at the end of the target;
         // without it each print would duplicate the content.
         DocumentPrint.Blocks.Clear();
         DeepCloneDocument(Document, DocumentPrint);

         // Keys already carry the "$" prefix, added by KeyToMacro when the dictionary is built.
         var macroList = MacroDictionary.Keys;
         string textInRun = string.Empty;

         // Tests whether the current run contains "$"+key, ignoring case; the Any does not use its
         // element, so the result is that substring test when the dictionary has entries and false
         // when it is empty. Because it is a prefix test, Check("c") is true for "$cid" and also
         // for "$calibration", and Check("tin") is true for any "$tinnitus..." text.
         bool Check(string key) =>
            macroList.Any(_ => textInRun.IndexOf(KeyToMacro(key), StringComparison.OrdinalIgnoreCase) >= 0);

         try
         {
            string incorrectMacro = PrintModuleResources.IncorrectMacro;
            //Search a document for the macros
            var ans = new TextRange(DocumentPrint.ContentStart, DocumentPrint.ContentEnd);
            // Steps from the first insertion position through each context boundary; at each step
            // GetTextInRun reads the text up to the next element boundary, so a run is a stretch
            // of text with uniform formatting.
            for (var position = ans.Start.GetInsertionPosition(LogicalDirection.Forward); position != null;
               position = position.GetNextContextPosition(LogicalDirection.Forward))
            {
               textInRun = position.GetTextInRun(LogicalDirection.Forward);
               var sb = new StringBuilder();
               // Element starts and ends give empty runs; they and whitespace-only runs are
               // skipped.
               if (string.IsNullOrWhiteSpace(textInRun))
               {
                  continue;
               }

               // Runs that contain no known macro are left untouched, including their formatting.
               if (!macroList.Any(key => textInRun.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0))
               {
                  continue;
               }

               // $ptime and $pdate, like $system below, are replaced in every matching run without
               // a Check guard. The "$" anchor keeps keys apart: "$device" does not occur inside
               // "$auddevice", so the order of the replacements does not make one key eat another.
               incorrectMacro = Replace(textInRun, "ptime", FormatTime(DateTime.Now));
               incorrectMacro = Replace(incorrectMacro, "pdate", FormatDate(DateTime.Now.Date));

               // Each module block is entered only when the run mentions that module's prefix, so
               // sessions are filtered only when needed. A null Sessions throws here and is
               // handled by the catch below.
               if (Check("aud"))
               {
                  var sessionsAud =
                     Sessions.Where(x => x.ModuleId == ModuleId.Aud);
                  // Time and date come from the first session of the module; with no session the
                  // macro becomes empty.
                  incorrectMacro = Replace(incorrectMacro, "audSessionTime",
                     sessionsAud.Select(x =>
                        FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()?.ToString() ??
                     string.Empty);
                  incorrectMacro = Replace(incorrectMacro, "audSessionDate",
                     sessionsAud.Select(x =>
                        FormatDate(x.CreationDate.Date)).FirstOrDefault()?.ToString() ?? string.Empty);
                  // Uses the first session's device name, or the localized no-hardware text when
                  // there is no session or the name is null.
                  incorrectMacro = Replace(incorrectMacro, "auddevice",
                     sessionsAud.Select(x => x.DeviceName).FirstOrDefault() ?? LocalizationResources.NoHardwareFound);
                  if (Check("audcalibration"))
                  {
                     sb = new StringBuilder();
                     // Calibration is taken from the last audiometry session, while time, date and
                     // device above come from the first.
                     FormatAudCalibrationData(sessionsAud.LastOrDefault(), sb);
                     incorrectMacro = Replace(incorrectMacro, "audcalibration", sb.ToString());
                  }

                  if (Check("audserial"))
                  {
                     // The serial comes from the last session that has a non-empty serial.
                     incorrectMacro = Replace(incorrectMacro, "audserial", GetSessionDeviceSerial(sessionsAud));
                  }
               }

               if (Check("rem"))
               {
                  var sessionsRem =
                     Sessions.Where(x => x.ModuleId == ModuleId.Rem);
                  incorrectMacro = Replace(incorrectMacro, "remSessionTime",
                     sessionsRem.Select(x =>
                        FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()?.ToString() ??
                     string.Empty);
                  incorrectMacro = Replace(incorrectMacro, "remSessionDate",
                     sessionsRem.Select(x =>
                        FormatDate(x.CreationDate.Date)).FirstOrDefault()?.ToString() ?? string.Empty);
                  incorrectMacro = Replace(incorrectMacro, "remdevice",
                     sessionsRem.Select(x => x.DeviceName).FirstOrDefault() ?? LocalizationResources.NoHardwareFound);
                  if (Check("remcalibration"))
                  {
                     sb = new StringBuilder();
                     FormatRemCalibrationData(sessionsRem, sb);
                     incorrectMacro = Replace(incorrectMacro, "remcalibration", sb.ToString());
                  }

                  if (Check("remserial"))
                  {
                     incorrectMacro = Replace(incorrectMacro, "remserial", GetSessionDeviceSerial(sessionsRem));
                  }
               }

               if (Check("hit"))
               {
                  var sessionsHit = Sessions.Where(x => x.ModuleId == ModuleId.Hit);
                  incorrectMacro = Replace(incorrectMacro, "hitSessionTime",
                     sessionsHit.Select(x =>
                        FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()?.ToString() ??
                     string.Empty);
                  incorrectMacro = Replace(incorrectMacro, "hitSessionDate",
                     sessionsHit.Select(x =>
                        FormatDate(x.CreationDate.Date)).FirstOrDefault()?.ToString() ?? string.Empty);
                  incorrectMacro = Replace(incorrectMacro, "hitdevice",
                     sessionsHit.Select(x => x.DeviceName).FirstOrDefault() ?? LocalizationResources.NoHardwareFound);
                  if (Check("hitcalibration"))
                  {
                     sb = new StringBuilder();
                     FormatHitCalibrationData(sessionsHit, sb);
                     incorrectMacro = Replace(incorrectMacro, "hitcalibration", sb.ToString());
                  }

                  if (Check("hitserial"))
                  {
                     incorrectMacro = Replace(incorrectMacro, "hitserial", GetSessionDeviceSerial(sessionsHit));
                  }

                  // The HIT standard comes from suite settings and does not depend on any session.
                  var hitStandard = (SuiteProps.GetSetting<HitSettings>().GeneralHitSettings.Standard
                     .ToStandardString() ?? string.Empty);
                  incorrectMacro = Replace(incorrectMacro, "hitstandard", hitStandard);
               }

               if (Check("hearingaid"))
               {
                  var sessionsHit = Sessions.Where(x => x.ModuleId == ModuleId.Hit);
                  // Each ear uses the first HIT session for that side; a null serial becomes empty
                  // through Replace.
                  incorrectMacro = Replace(incorrectMacro, "hearingaidserialleft",
                     GetHearingAidSerial(sessionsHit.FirstOrDefault(x => x.Earside == Earside.Left)));
                  incorrectMacro = Replace(incorrectMacro, "hearingaidserialright",
                     GetHearingAidSerial(sessionsHit.FirstOrDefault(x => x.Earside == Earside.Right)));
               }

               if (Check("imp"))
               {
                  var sessionImp =
                     Sessions.Where(x => x.ModuleId == ModuleId.Imp);
                  incorrectMacro = Replace(incorrectMacro, "impSessionTime",
                     sessionImp.Select(x =>
                        FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()?.ToString() ??
                     string.Empty);
                  incorrectMacro = Replace(incorrectMacro, "impSessionDate",
                     sessionImp.Select(x =>
                        FormatDate(x.CreationDate.Date)).FirstOrDefault()?.ToString() ?? string.Empty);
               }

               if (Check("vo"))
               {
                  var sessionVo = Sessions.Where(x => x.ModuleId == ModuleId.Vo);
                  incorrectMacro = Replace(incorrectMacro, "voSessionTime",
                     sessionVo.Select(x =>
                        FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()?.ToString() ??
                     string.Empty);
                  incorrectMacro = Replace(incorrectMacro, "voSessionDate",
                     sessionVo.Where(x => x.ModuleId == ModuleId.Vo).Select(x =>
                        FormatDate(x.CreationDate.Date)).FirstOrDefault()?.ToString() ?? string.Empty);
               }

               // Client macros all read the Client override, so they reflect the first session
               // client, not the assigned one.
               if (Check("c"))
               {
                  incorrectMacro = Replace(incorrectMacro, "cid", Client?.ClientId.ToString() ?? "");
                  incorrectMacro = Replace(incorrectMacro, "cHealthId", Client?.SSN ?? "");
                  // Full client text is the name, a line break, then birthdate with age and
                  // gender; empty parts are dropped by CombineStrings, so a client with no
                  // birthdate and Unknown gender gives just the name with no trailing separator.
                  incorrectMacro = Replace(incorrectMacro, "cfull",
                     CombineStrings("\n", new[]
                     {
                        Client?.GetFullName(), CombineStrings(", ",
                           GetBirthdateString(Client?.DateOfBirth),
                           Client != null && Client.Gender != Gender.Unknown
                              ? Client?.Gender.Convert()
                              : string.Empty)
                     }));
                  // Unlike $cfull, this and $cgender print the gender enum name even when it is
                  // Unknown.
                  incorrectMacro = Replace(incorrectMacro, "cinfo",
                     CombineStrings(", ",
                        GetBirthdateString(Client?.DateOfBirth),
                        Client?.Gender.ToString()));
                  incorrectMacro = Replace(incorrectMacro, "cname", Client?.GetFullName() ?? "");
                  incorrectMacro = Replace(incorrectMacro, "cdob",
                     FormatDate(Client?.DateOfBirth?.Date) ?? "");
                  incorrectMacro =
                     Replace(incorrectMacro, "cage", GetAgeString(Client?.DateOfBirth));
                  incorrectMacro = Replace(incorrectMacro, "cgender",
                     Client?.Gender.ToString() ?? "");
                  incorrectMacro = Replace(incorrectMacro, "caddress",
                     Client?.GetFullAddress(false) ?? "");
                  incorrectMacro = Replace(incorrectMacro, "cmobilephone",
                     Client?.MobilePhone?.ToString() ?? "");
                  incorrectMacro = Replace(incorrectMacro, "chomephone",
                     Client?.HomePhone?.ToString() ?? "");
                  // Joins mobile and home phone with ", ", skipping whichever is empty.
                  incorrectMacro = Replace(incorrectMacro, "cphone",
                     CombineStrings(", ", Client?.MobilePhone, Client?.HomePhone));
               }

               if (Check("login"))
               {
                  incorrectMacro =
                     Replace(incorrectMacro, "loginUserFullName", User?.Name?.ToString() ?? "");
               }

               // Runs containing any "$tinnitus" text skip this block entirely, so "$tin..."
               // macros are expanded only in runs without "$tinnitus".
               if (Check("tin") && !Check("tinnitus"))
               {
                  var sessionsTin = Sessions.Where(x => x.ModuleId == ModuleId.Tinnitus);
                  if (sessionsTin != null && sessionsTin.Any())
                  {
                     incorrectMacro = Replace(incorrectMacro, "tinSessionTime",
                        sessionsTin.Select(x => FormatTime(x.CreationDate.TimeOfDay))
                           .FirstOrDefault()?.ToString() ?? string.Empty);
                     incorrectMacro = Replace(incorrectMacro, "tinSessionDate",
                        sessionsTin.Select(x => FormatDate(x.CreationDate.Date))
                           .FirstOrDefault()?.ToString() ?? string.Empty);
                     incorrectMacro = Replace(incorrectMacro, "tinDevice",
                        sessionsTin.Select(x => x.DeviceName).FirstOrDefault() ?? LocalizationResources.NoHardwareFound);
                     if (Check("tinCalibration"))
                     {
                        sb = new StringBuilder();
                        FormatTinnitusCalibrationData(sessionsTin.LastOrDefault(), sb);
                        incorrectMacro = Replace(incorrectMacro, "tinCalibration", sb.ToString());
                     }

                     if (Check("tinSerial"))
                     {
                        incorrectMacro = Replace(incorrectMacro, "tinSerial", GetSessionDeviceSerial(sessionsTin));
                     }
                  }
               }

               if (Check("tinnitus"))
               {
                  var sessionsTin =
                     Sessions.Where(x => x.ModuleId == ModuleId.Tinnitus);
                  incorrectMacro = Replace(incorrectMacro, "tinnitusSessionTime",
                     sessionsTin.Select(x =>
                        FormatTime(x.CreationDate.TimeOfDay)).FirstOrDefault()?.ToString() ??
                     string.Empty);
                  incorrectMacro = Replace(incorrectMacro, "tinnitusSessionDate",
                     sessionsTin.Select(x =>
                        FormatDate(x.CreationDate.Date)).FirstOrDefault()?.ToString() ?? string.Empty);
               }

               // Lists one device name per module, taken from that module's first session; modules
               // whose first session has no name are skipped. Example: Aud first named "X" and Rem
               // first unnamed gives "X".
               if (Check("device"))
               {
                  sb = new StringBuilder();
                  foreach (var sessions in Sessions.GroupBy(x => x.ModuleId))
                  {
                     if (string.IsNullOrEmpty(sessions.FirstOrDefault()?.DeviceName))
                     {
                        continue;
                     }

                     if (sb.Length != 0)
                     {
                        sb.Append(", ");
                     }

                     sb.Append(sessions.FirstOrDefault()?.DeviceName);
                  }

                  incorrectMacro = Replace(incorrectMacro, "device", sb.ToString());
               }

               if (Check("serial"))
               {
                  sb = new StringBuilder();
                  FormatDeviceSerials(sb);
                  incorrectMacro = Replace(incorrectMacro, "serial", sb.ToString());
               }

               incorrectMacro = Replace(incorrectMacro, "system", Sessions.Select(x => x.Description)
                  .FirstOrDefault()?.ToString() ?? "");
               // Combines audiometry, REM and HIT calibration blocks into one builder, selecting
               // sessions by the module CalibrationNeeded maps to.
               if (Check("calibration"))
               {
                  sb = new StringBuilder();
                  FormatAudCalibrationData(Sessions.Where(x => x.ModuleId.CalibrationNeeded() == ModuleId.Aud)
                     .LastOrDefault(), sb);
                  FormatRemCalibrationData(Sessions.Where(x => x.ModuleId.CalibrationNeeded() == ModuleId.Rem), sb);
                  FormatHitCalibrationData(Sessions.Where(x => x.ModuleId.CalibrationNeeded() == ModuleId.Hit), sb);
                  incorrectMacro = Replace(incorrectMacro, "calibration", sb.ToString());
               }

               if (Check("splmeter"))
               {
                  sb = new StringBuilder();
                  FormatSplMeterData(sb);
                  incorrectMacro = Replace(incorrectMacro, "splmeter", sb.ToString());
               }

               // The range covers exactly the run text just read, so assigning Text swaps the
               // whole run for its expanded form.
               TextPointer startPos = position.GetPositionAtOffset(0, LogicalDirection.Forward);
               TextPointer endPos = startPos.GetPositionAtOffset(textInRun.Length, LogicalDirection.Forward);
               var textRange = new TextRange(startPos, endPos);
               textRange.Text = incorrectMacro;

               // When bold macros are enabled, the whole replaced run is set semibold, not only
               // the macro parts.
               if (!(m_printSettings ??= SuiteProps.GetSetting<PrintSettings>()).BoldMacros)
               {
                  continue;
               }

               textRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.SemiBold);
            }
         }
         catch (Exception e)
         {
            // An exception ends the walk: runs already processed stay expanded, the rest keep raw
            // macros, and the user sees the run that failed before the error is logged under
            // "Printing".
            SuiteProps.WarningMessageBox(
               $"Unexpected error during macro expansion ('{textInRun}')\n{e.Message}");
            ErrorLogger.Log("Printing", e);
         }
      }

      /// <summary>
      /// Normalizes the key to "$key" and replaces every case-insensitive match; a null replacement
      /// becomes empty and a null source gives null. Example: Replace("Date: $PDATE", "pdate", "x")
      /// gives "Date: x".
      /// </summary>
      private string Replace(string source, string key, string replace) =>
         source?.Replace(KeyToMacro(key), replace ?? "", StringComparison.OrdinalIgnoreCase);

      private string CombineStrings(string separator, IList<string> strings) =>
         CombineStrings(separator, strings?.ToArray());

      /// <summary>
      /// Skips null and empty parts and puts the separator only between kept parts: (", ", "a", "",
      /// "b") gives "a, b". Whitespace-only parts are kept.
      /// </summary>
      private string CombineStrings(string separator, params string[] strings)
      {
         string result = string.Empty;
         if (strings == null || strings.Length == 0)
         {
            return result;
         }

         foreach (var str in strings)
         {
            if (string.IsNullOrEmpty(str))
            {
               continue;
            }

            if (!string.IsNullOrEmpty(result))
            {
               result += separator;
            }

            result += str;
         }

         return result;
      }

      /// <summary>
      /// Appends the measuring equipment's name, serial and calibration date from calibration
      /// settings; nothing is appended when those settings are missing.
      /// </summary>
      private void FormatSplMeterData(StringBuilder sb)
      {
         var settings = SuiteProps.GetSetting<CalibrationSettings>()?.EquipmentSettings;
         if (settings != null)
         {
            sb.Append(CombineStrings(", ",
               settings.Name,
               settings.Serial,
               FormatDate(settings.CalibrationDate)));
         }
      }

      /// <summary>
      /// Uses the first tone audiometry data set of the session and writes a header followed by one
      /// line per transducer name.
      /// </summary>
      private void FormatAudCalibrationData(ISession session, StringBuilder sb)
      {
         if (session?.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry) is not AudiometryDataSet audSet)
         {
            return;
         }

         sb.Append($"{PrintModuleResources.AUDCalibration} :");

         // Grouping by transducer type and ordering by key reorders the curves by type while
         // keeping each type's curves in their original order.
         var transducers = audSet.Data
            .GroupBy(x => x.TransducerData.Transducer.Type)
            .OrderBy(x => x.Key)
            .SelectMany(g => g);

         foreach (var data in transducers.GroupBy(x => x.TransducerName)
            .Select(y => new
            {
               Name = y.Key,
               List = y.ToList()
            }))
         {
            string name = data.Name;
            // Per transducer, the earliest calibration date is shown and the serials of all its
            // curves are joined with "/" in curve order, repeats included; two curves with serials
            // S1 and S2 give "S1/S2".
            string date = FormatDate(data.List.Select(x => x.TransducerData.CalibrationDate)
               .OrderBy(y => y).FirstOrDefault());
            string serial = null;
            foreach (var curveData in data.List)
            {
               serial = string.IsNullOrEmpty(serial)
                  ? curveData.TransducerData?.Serial
                  : $"{serial}/{curveData.TransducerData?.Serial}";
            }

            sb.AppendLine(string.Empty);
            sb.Append(CombineStrings(", ",
               name,
               serial,
               date));
         }
      }

      /// <summary>
      /// Writes one "name, serial, date" line, leaving out empty parts.
      /// </summary>
      private void FormatTransducerData(TransducerData trData, StringBuilder sb)
      {
         sb.Append(CombineStrings(", ",
            trData.GetName(false),
            trData.Serial,
            FormatDate(trData.CalibrationDate)));
      }

      /// <summary>
      /// Picks the transducer with the earliest calibration date among tinnitus entries that have
      /// one; with no tinnitus set or no dated transducer nothing is appended and false is
      /// returned. The header reuses the audiometry calibration text.
      /// </summary>
      private bool FormatTinnitusCalibrationData(ISession session, StringBuilder sb)
      {
         if (session?.FirstOrDefault(d => d.TestId == TestId.Tinnitus) is not TinnitusDataSet tinSet)
         {
            return false;
         }

         var trData = tinSet.Where(p => p is { TransducerData: not null, TransducerData.CalibrationDate: not null })
            .OrderBy(n => n.TransducerData?.CalibrationDate)
            .FirstOrDefault()?.TransducerData;
         if (trData?.CalibrationDate == null)
         {
            return false;
         }

         sb.AppendLine($"{PrintModuleResources.AUDCalibration} :");
         FormatTransducerData(trData, sb);
         return true;
      }

      /// <summary>
      /// Flattens all data sets of the sessions, takes the one with the latest
      /// GetCalibrationDate(false), and prints a header line and its calibration date; returns
      /// false and appends nothing when that date is null.
      /// </summary>
      private bool FormatRemCalibrationData(IEnumerable<ISession> remSessions, StringBuilder sb)
      {
         var latestSet = remSessions?.SelectMany(x => x)
            .OrderByDescending(x => x.GetCalibrationDate(false)).FirstOrDefault();
         if (latestSet?.CalibrationDate != null)
         {
            sb.AppendLine($"{PrintModuleResources.REMCalibration} :");
            sb.Append(FormatDate(latestSet.CalibrationDate));
            return true;
         }

         return false;
      }

      /// <summary>
      /// Each data set is cast to HitDataSet&lt;IHitCurveData&gt;; the newest curve by CreateTime
      /// across all sets chooses the set whose calibration date is printed.
      /// </summary>
      private bool FormatHitCalibrationData(IEnumerable<ISession> hitSessions, StringBuilder sb)
      {
         var sets = hitSessions?.SelectMany(x => x).Select(y => y as HitDataSet<IHitCurveData>).ToList();
         var latestCurve = sets?.SelectMany(y => y)
            .OrderByDescending(x => x.CreateTime).FirstOrDefault();
         var set = sets.Find(x => x.Contains(latestCurve));
         if (set?.CalibrationDate != null)
         {
            sb.AppendLine($"{PrintModuleResources.HITCalibration} :");
            sb.Append(FormatDate(set.CalibrationDate));
            return true;
         }

         return false;
      }

      /// <summary>
      /// Collects the last non-empty serial of each module, then keeps the first module per
      /// distinct serial. With more than one distinct serial each is prefixed by its module: Aud
      /// "A1", Rem "A1", Hit "H2" gives "Aud: A1, Hit: H2", while Aud and Rem both "A1" gives just
      /// "A1". Returns false when no module has a serial.
      /// </summary>
      private bool FormatDeviceSerials(StringBuilder sb)
      {
         List<(ModuleId Module, string Serial)> sessionSerials = null;
         foreach (var sessions in Sessions.GroupBy(x => x.ModuleId))
         {
            string serial = GetSessionDeviceSerial(sessions);
            if (!string.IsNullOrEmpty(serial))
            {
               (sessionSerials ??= new List<(ModuleId, string)>()).Add((sessions.First().ModuleId, serial));
            }
         }

         if (sessionSerials == null)
         {
            return false;
         }

         sessionSerials = sessionSerials.GroupBy(s => s.Serial).Select(s => s.First())
            .ToList();
         foreach ((ModuleId Module, string Serial) sessionSerial in sessionSerials)
         {
            if (sb.Length != 0)
            {
               sb.Append(", ");
            }

            if (sessionSerials.Count > 1)
            {
               sb.Append($"{sessionSerial.Module}: ");
            }

            sb.Append(sessionSerial.Serial ?? "  ");
         }

         return sb.Length > 0;
      }

      /// <summary>
      /// Returns the serial of the last session that has one, or an empty string when none does or
      /// sessions is null.
      /// </summary>
      private string GetSessionDeviceSerial(IEnumerable<ISession> sessions)
      {
         var session = sessions?.LastOrDefault(s => !string.IsNullOrEmpty(s?.DeviceSerial));
         if (session != null)
         {
            return session.DeviceSerial;
         }

         return string.Empty;
      }

      /// <summary>
      /// Flattens the curves of every HIT data set in the session and reads the hearing-aid serial
      /// from the conditions of the newest curve; returns null when the session or any link in that
      /// chain is missing.
      /// </summary>
      private string GetHearingAidSerial(ISession hitSession)
      {
         return hitSession?.SelectMany(x => x as HitDataSet<IHitCurveData>).ToList()
            .OrderByDescending(x => x.CreateTime).FirstOrDefault()?
            .Conditions?.HearingAidInfo?.Serial;
      }

      /// <summary>
      /// Copies content by saving the whole source as a XAML package and loading it into an empty
      /// range at the target's end, so content is appended to whatever the target already holds.
      /// </summary>
      public static void DeepCloneDocument(FlowDocument from, FlowDocument to)
      {
         var sourceRange = new TextRange(from.ContentStart, from.ContentEnd);
         using var memoryStream = new MemoryStream();
         //Serialise in XmlPackageFormat
         sourceRange.Save(memoryStream, DataFormats.XamlPackage);
         // Save leaves the stream at its end; rewinding is needed so Load reads the package from
         // the start.
         memoryStream.Position = 0;
         //Get position of the end of the document
         TextRange targetRange = new TextRange(to.ContentEnd, to.ContentEnd);
         //Load xaml
         targetRange.Load(memoryStream, DataFormats.XamlPackage);
      }

      /// <summary>
      /// Adds the "$" prefix only when missing, so applying it twice gives the same macro.
      /// </summary>
      private string KeyToMacro(string key) => key[0] == '$' ? key : "$" + key;

      public IDictionary<string, string> MacroDictionary
      {
         // Built once from the macro resources for the current UI culture, with parent-culture
         // fallback enabled; later culture changes do not rebuild it.
         get
         {
            if (m_macros != null)
            {
               return m_macros;
            }

            m_macros = new Dictionary<string, string>();
            ResourceSet resourceSet = new ResourceManager(typeof(MacroResources))
               .GetResourceSet(CultureInfo.CurrentUICulture, true,
                  true);
            foreach (DictionaryEntry d in resourceSet!)
            {
               // Keys are stored in "$" form so lookups and Check use the same text that appears
               // in documents.
               m_macros.Add(KeyToMacro(d.Key.ToString()), d.Value.ToString());
            }

            // Rebuilt in order of the display values; the sorted copy replaces the cache.
            m_macros = m_macros.OrderBy(m => m.Value).ToDictionary(m => m.Key, m => m.Value);
            return m_macros;
         }
      }

      /// <summary>
      /// Gives "date (age)" for a set, non-default birthdate and an empty string otherwise.
      /// </summary>
      private static string GetBirthdateString(DateTime? dateOfBirth) =>
         dateOfBirth is {} date && date != default
            ? $"{FormatDate(date.Date)} ({GetAgeString(dateOfBirth)})"
            : string.Empty;

      private static string GetAgeString(DateTime? dateOfBirth)
      {
         if (!dateOfBirth.HasValue)
         {
            return string.Empty;
         }

         var age = AgeCalculator.Calculate(dateOfBirth.Value);
         // Under three years the months are added: 2 years 5 months gives "2 (+5)" plus the years
         // suffix, while 40 years gives "40" plus the suffix. A missing birthdate or a null
         // calculation gives an empty string.
         return age == null
            ? string.Empty
            : age.Years < 3 
               ? $"{age.Years} (+{age.Months}) {PrintModuleResources.YearsOldShort}" 
               : $"{age.Years} {PrintModuleResources.YearsOldShort}";
      }
   }
}
