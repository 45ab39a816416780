/*
 * Builds the print element for the audiogram symbol legend. It holds an AudioSymbolsViewModel
 * whose exclude mask, size and naming come from this element's options. Load creates that model
 * once. After Load, a change to ShowFF, ShowStates, PreferShortNames or FontSize rebuilds the
 * model and raises a change for AudioSymbolsViewModel, while a sessions update only recomputes the
 * mask on the existing model.
 */
using System.Linq;
using Newtonsoft.Json;
using Common.Config.TestSettings.Aud;
using Common.Data.Tinnitus;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud;
using Common.Print.Views.Aud.Audiometry;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Print.ViewModels.Aud.Audiometry
{
    /// <summary>
    /// Implementation of <see cref="PrintElementViewModel"/> for selecting which audiometry symbol to print
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintAudioSymbolsViewModel : PrintElementViewModel
    {
        /// <summary>
        /// Null until Load creates it; OnSessionsUpdated does nothing while it is null.
        /// </summary>
        private AudioSymbolsViewModel m_audioSymbolsViewModel;
        private bool m_showFF = true;
        private bool m_showStates;
        private bool m_preferShortNames;
        /// <summary>
        /// Symbol size used when FontSize is null.
        /// </summary>
        private const int c_symbolSize = 12;

        /// <summary>
        /// Loaded lazily by GetExcludeMask on first use and then reused.
        /// </summary>
        private AudSettings m_audSettings;

        /// <summary>
        /// Default ctor.
        /// </summary>
        public PrintAudioSymbolsViewModel()
        {
            Name = Name = PrintModuleResources.AUDAudioSymbolsHeader;
            GroupId = PrintElementGroupId.Aud;
            StatusText = Name;

            HasFontSize = true;
            HasHorizontalAlignment = true;
        }

        /// <summary>
        /// <see cref="PrintElementViewModel.DefaultWidth"/>
        /// </summary>
        public override double? DefaultWidth => 230d;

        /// <summary>
        /// <see cref="PrintElementViewModel.DefaultHeight"/>
        /// </summary>
        public override double? DefaultHeight => 230d;

        /// <summary>
        /// Combines the symbol groups to hide into one flag value, where a set bit hides that
        /// group. With the defaults (FF shown, states hidden) and no tinnitus data, the result is
        /// StatusMask | Tinnitus.
        /// </summary>
        private SymbolKey GetExcludeMask()
        {
            var excludeMask = (SymbolKey)0;

            if (!m_showStates)
            {
                excludeMask |= SymbolKey.StatusMask;
            }
            if (!m_showFF)
            {
                excludeMask |= SymbolKey.TransducerFF;
            }

            if (m_audSettings == null)
            {
                m_audSettings = SettingsManager.GetSetting<AudSettings>();
            }

            // Tinnitus is shown only if the setting allows it and the first Tinnitus-module
            // session holds a Tinnitus test data set with at least one entry. A missing session or
            // data set leaves it hidden.
            var showTinnitus = false;
            if (m_audSettings.TinnitusSettings.ShowOnAudiogram)
            {
                var tinnitusDataSet = (TinnitusDataSet)Sessions?
                    .FirstOrDefault(m => m.ModuleId == ModuleId.Tinnitus)?
                    .FirstOrDefault(n => n.TestId == TestId.Tinnitus);
                //looks for tinnitus match data set to show tinnitus, for any tinnitus symbol
                showTinnitus = tinnitusDataSet != null && tinnitusDataSet.Any();
            }
            if (!showTinnitus)
            {
                excludeMask |= SymbolKey.Tinnitus;
            }
            return excludeMask;
        }
        private AudioSymbolsViewModel CreateAudioSymbolsViewModel()
        {
            var excludeMask = GetExcludeMask();
            // A zero mask is passed as null rather than 0, and a null FontSize falls back to
            // c_symbolSize, giving size 12.
            var audioSymbolsViewModel = new AudioSymbolsViewModel
            {
                SymbolSize = FontSize ?? c_symbolSize,
                ExcludeMask = excludeMask == 0 ? null : (SymbolKey?)excludeMask,
                UseShortNames = PreferShortNames
            };
            return audioSymbolsViewModel;
        }

        /// <inheritdoc/>
        protected override void OnSessionsUpdated()
        {
            // Before Load there is no model to update, and Load later builds one from the current
            // Sessions.
            if (m_audioSymbolsViewModel == null)
            {
                return;
            }

            var excludeMask = GetExcludeMask();
            m_audioSymbolsViewModel.ExcludeMask = excludeMask == 0 ? null : (SymbolKey?)excludeMask;
        }

        /// <summary>
        /// <see cref="PrintElementViewModel.Load"/>
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);
            // Repeated Load calls reuse the existing model instead of rebuilding it.
            if (m_audioSymbolsViewModel == null)
            {
                m_audioSymbolsViewModel = CreateAudioSymbolsViewModel();
            }
            Content = new PrintAudioSymbolsView(this);

            if (Content != null)
            {
                // The settings view is only needed for editing, so it is skipped when loading for
                // printing.
                if (!printing)
                {
                    SettingsView = new PrintAudioSymbolsSettingsView(this);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The Audiogram Symbols view model
        /// </summary>
        public AudioSymbolsViewModel AudioSymbolsViewModel => m_audioSymbolsViewModel;

        private void RefreshContent()
        {
            // Content is only a PrintAudioSymbolsView after Load, so option changes made earlier
            // are just stored and picked up when Load creates the model.
            if (Content is PrintAudioSymbolsView)
            {
                m_audioSymbolsViewModel = CreateAudioSymbolsViewModel();
                // AudioSymbolsViewModel has no setter, so this notification is how a bound view
                // learns of the new instance.
                OnPropertyChanged(nameof(AudioSymbolsViewModel));
            }
        }

        /// <summary>
        /// Gets/sets the option to display the free field (FF) symbols.
        /// </summary>
        [JsonProperty]
        public bool ShowFF
        {
            get => m_showFF;
            set
            {
                // SetProperty reports whether the value changed, so assigning the same value does
                // not rebuild the model.
                if (SetProperty(value, ref m_showFF))
                {
                    RefreshContent();
                }
            }
        }

        /// <summary>
        /// Gets/sets the option to display the state symbols.
        /// </summary>
        [JsonProperty]
        public bool ShowStates
        {
            get => m_showStates;
            set
            {
                if (SetProperty(value, ref m_showStates))
                {
                    RefreshContent();
                }
            }
        }

        /// <summary>
        /// Gets/sets which Names are used for Symbols that are printed
        /// </summary>
        [JsonProperty]
        public bool PreferShortNames
        {
            get => m_preferShortNames;
            set
            {
                if (SetProperty(value, ref m_preferShortNames))
                {
                    RefreshContent();
                }
            }
        }

        public override double? FontSize
        {
            get => base.FontSize;
            set
            {
                // Equals compares the boxed nullable values, so setting the same size, or null
                // again, skips the rebuild.
                if (Equals(value, base.FontSize))
                {
                    return;
                }
                base.FontSize = value;
                RefreshContent();
            }
        }
    }
}
