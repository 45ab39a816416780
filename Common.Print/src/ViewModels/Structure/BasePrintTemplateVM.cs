using System.IO;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Common.Interfaces.Configuration;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Structure
{
    /// <summary>
    /// Model of the print template and all its pages.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BasePrintTemplateVM : SimpleBaseViewModel
    {
        public const string TemplateDirectory = "PrintTemplates";
        public const string TemplateFileExtension = ".ptpl";
        /// <summary>
        /// Shared by all templates and resolved once from the configuration's data path, so later
        /// configuration changes are not picked up.
        /// </summary>
        private static string m_dirPath;

        /// <summary>
        /// Name of the template.
        /// </summary>
        private string m_name;

        private string m_originalName;

        /// <summary>
        /// Gets the directory path of all templates.
        /// </summary>
        [JsonIgnore]
        public string DirectoryPath
        {
            get
            {
                if (m_dirPath == null)
                {
                    m_dirPath = Path.Combine(SeldavexServiceProvider.Resolve<IConfiguration>().DataPath, TemplateDirectory);
                }

                return m_dirPath;
            }
        }

        /// <summary>
        /// Name of the template.
        /// </summary>
        [JsonIgnore]
        public string Name
        {
            get => m_name;
            set
            {
                // Renaming marks the template dirty only when the value actually changes.
                if (SetProperty(value, ref m_name, nameof(Name)))
                {
                    HasUnsavedData = true;
                }
            }
        }

        /// <summary>
        /// Backup of name prop.
        /// </summary>
        [JsonIgnore]
        public string OriginalName
        {
            get => m_originalName;
            set
            {
                // OriginalName is the backup of Name; changing it also marks the template as
                // having unsaved data.
                if (SetProperty(value, ref m_originalName, nameof(OriginalName)))
                {
                    HasUnsavedData = true;
                }
            }
        }
    }
}
