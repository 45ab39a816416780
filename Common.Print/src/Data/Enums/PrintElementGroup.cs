/*
 * Print element groups are keyed by strings: fixed ids such as "Header" and "General", and module
 * ids that are a ModuleId member name. The extensions parse a string back into a ModuleId and
 * choose its display text, so a group id counts as a module id exactly when it parses to a member
 * other than Undefined.
 */
using System;
using System.Text;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;

namespace Common.Print.Data.Enums
{
    public static class PrintElementGroupId
    {
        public const string Header = "Header";

        public const string Common = "General";

        public static string Aud => FromModuleId(ModuleId.Aud);

        public static string Imp => FromModuleId(ModuleId.Imp);

        public static string Rem => FromModuleId(ModuleId.Rem);

        public static string Lsm => FromModuleId(ModuleId.Lsm);

        public static string Hit => FromModuleId(ModuleId.Hit);

        public static string Vo => FromModuleId(ModuleId.Vo);

        public static string VROA => FromModuleId(ModuleId.VROA);

        public static string Tinnitus => FromModuleId(ModuleId.Aud);

        /// <summary>
        /// Enum.ToString gives the member name, e.g. ModuleId.Rem gives "Rem", which ToModuleId
        /// parses back.
        /// </summary>
        private static string FromModuleId(ModuleId moduleId)
        {
            return moduleId.ToString();
        }
    }

    public static class PrintElementGroupIdExtensions
    {
        public static bool IsModuleId(this string id)
        {
            return id.ToModuleId() != ModuleId.Undefined;
        }

        /// <summary>
        /// Case-insensitive parse. Null, empty, unknown text and "Undefined" all give ModuleId.Undefined.
        /// </summary>
        public static ModuleId ToModuleId(this string id)
        {
            if (string.IsNullOrEmpty(id))
                return ModuleId.Undefined;

            ModuleId moduleId = ModuleId.Undefined;
            // Parsing ignores case, so "rem" and "REM" both give ModuleId.Rem.
            if (!Enum.TryParse(id, true, out moduleId) || moduleId == ModuleId.Undefined)
                return ModuleId.Undefined;

            return moduleId;
        }

        public static string LocalizedGroupId(this string id)
        {
            // Module ids take the short localized enum name, and other ids such as "Header" are
            // looked up as keys in PrintModuleResources.
            if (id.ToModuleId() != ModuleId.Undefined)
                return EnumLocalizationConverter.Convert(id.ToModuleId(), "short");
            else
                return SuiteProps.ResourceStringOrDefault(id, PrintModuleResources.ResourceManager);
        }
    }
}
