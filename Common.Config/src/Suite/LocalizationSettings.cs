using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Symbol;
using Common.SuiteTools;

namespace Common.Config.Suite
{
    /// <summary>
    /// Language of the program, the audiogram symbol set, and the default word lists of the speech
    /// tests. The language starts as the culture the program runs in.
    /// </summary>
    public class LocalizationSettings : Settings, ISymbolManagerSettings
    {
        private string m_language = CultureProps.CultureCode;
        private string m_symbolSet;
        private BcSymbolLineTypes m_bcSymbolLineType;
        private bool m_ignoreWordListFileTypes;
        private WordListType m_defaultSrtWordListType;
        private WordListType m_defaultWrWordListType;
        private WordListType m_defaultMclWordListType;
        private WordListType m_defaultUclWordListType;
        private string m_technicalSupportUrl;

        [DoNotShow]
        public string Language { get => m_language; set => SetProperty(value, ref m_language); }

        [DoNotShow]
        public string SymbolSet { get => m_symbolSet; set => SetProperty(value, ref m_symbolSet); }

        [DoNotShow]
        public BcSymbolLineTypes BcSymbolLineType { get => m_bcSymbolLineType; set => SetProperty(value, ref m_bcSymbolLineType); }

        /// <summary>
        /// When set, the word list type a test records is the default one, whatever its file says.
        /// </summary>
        [DoNotShow]
        public bool IgnoreWordListFileTypes { get => m_ignoreWordListFileTypes; set => SetProperty(value, ref m_ignoreWordListFileTypes); }

        [DoNotShow]
        public WordListType DefaultSrtWordListType { get => m_defaultSrtWordListType; set => SetProperty(value, ref m_defaultSrtWordListType); }

        [DoNotShow]
        public WordListType DefaultWrWordListType { get => m_defaultWrWordListType; set => SetProperty(value, ref m_defaultWrWordListType); }

        [DoNotShow]
        public WordListType DefaultMclWordListType { get => m_defaultMclWordListType; set => SetProperty(value, ref m_defaultMclWordListType); }

        [DoNotShow]
        public WordListType DefaultUclWordListType { get => m_defaultUclWordListType; set => SetProperty(value, ref m_defaultUclWordListType); }

        /// <summary>
        /// A regional support page; null uses the program's own.
        /// </summary>
        [DoNotShow]
        public string TechnicalSupportURL { get => m_technicalSupportUrl; set => SetProperty(value, ref m_technicalSupportUrl); }
    }
}
