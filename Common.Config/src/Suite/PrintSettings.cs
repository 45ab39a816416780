using System.Collections.Generic;
using System.Windows;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Config.Suite
{
    /// <summary>
    /// Print templates chosen by default, the report options, and the state of the print editor.
    /// </summary>
    [SettingFlags(SettingFlags.Common)]
    public class PrintSettings : RootSettings
    {
        private string m_globalDefaultPrintTemplate;
        private bool m_ignoreDefaultTemplates;
        private bool? m_showPageNumbers;
        private int m_pdfQuality = 100;
        private string m_defaultPaperType;
        private double m_editorGrid = 5;
        private double m_editorWindowZoom = 0.75;
        private Thickness? m_editorPageMargin;
        private bool m_boldMacros;

        /// <summary>
        /// The template used when the module has none of its own.
        /// </summary>
        [DoNotShow]
        public string GlobalDefaultPrintTemplate { get => m_globalDefaultPrintTemplate; set => SetProperty(value, ref m_globalDefaultPrintTemplate); }

        /// <summary>
        /// Template file name per module; a null name means the module uses the global one.
        /// </summary>
        [DoNotShow]
        public Dictionary<ModuleId, string> ModuleDefaultPrintTemplates { get; set; } = new Dictionary<ModuleId, string>();

        [DoNotShow]
        public ReportSettings ReportSettings { get; set; } = new ReportSettings();

        /// <summary>
        /// When set, only the user's own templates are listed, not the shipped ones.
        /// </summary>
        [Label("IgnoreDefaultTemplates")]
        public bool IgnoreDefaultTemplates { get => m_ignoreDefaultTemplates; set => SetProperty(value, ref m_ignoreDefaultTemplates); }

        /// <summary>
        /// Overrides the templates' own choice when set.
        /// </summary>
        [DoNotShow]
        public bool? ShowPageNumbers { get => m_showPageNumbers; set => SetProperty(value, ref m_showPageNumbers); }

        /// <summary>
        /// Quality of the page images in a PDF: 100 gives lossless PNG, a lower value JPEG at that
        /// quality (1 to 100).
        /// </summary>
        [Label("PdfQuality")]
        public int PdfQuality { get => m_pdfQuality; set => SetProperty(value, ref m_pdfQuality); }

        [DoNotShow]
        public string DefaultPaperType { get => m_defaultPaperType; set => SetProperty(value, ref m_defaultPaperType); }

        [DoNotShow]
        public double EditorGrid { get => m_editorGrid; set => SetProperty(value, ref m_editorGrid); }

        [DoNotShow]
        public double EditorWindowZoom { get => m_editorWindowZoom; set => SetProperty(value, ref m_editorWindowZoom); }

        [DoNotShow]
        public Thickness? EditorPageMargin { get => m_editorPageMargin; set => SetProperty(value, ref m_editorPageMargin); }

        [DoNotShow]
        public WindowsPosition EditorWindowPosition { get; set; }

        /// <summary>
        /// When set, the values the text elements fill in for their macros print in semi-bold.
        /// </summary>
        [Label("BoldMacros")]
        public bool BoldMacros { get => m_boldMacros; set => SetProperty(value, ref m_boldMacros); }
    }
}
