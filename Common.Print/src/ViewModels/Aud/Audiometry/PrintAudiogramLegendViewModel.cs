/*
 * Builds the printed legend for tone audiometry curves. Load creates the view and an empty Lines
 * collection, then UpdateLines fills it with one legend item per curve in the Aud session's tone
 * audiometry data set that matches the chosen ear side and audio mode. Setting Sessions picks the
 * Aud session and raises notifications. The OnPropertyChanged override turns notifications for
 * Earside, Sessions, the two Stenger properties and AudioMode into a rebuild of Lines. FontSize is
 * pushed to each legend item as its symbol size, and the Stenger text lists the distinct
 * frequencies of a positive Stenger result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Aud.Stenger;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Audiometry;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.Audiometry
{
    // Inside the namespace, so Resources names the suite strings, not the namespace Common.Print.Resources.
    using Resources = Common.Localization.Properties.Resources;

    [JsonObject(MemberSerialization.OptIn)]
    public class PrintAudiogramLegendViewModel : PrintElementEarsideViewModel
    {
        #region Fields

        private ObservableCollection<AudiogramLegendItemViewModel> m_lines;
        /// <summary>
        /// The first session whose ModuleId is Aud, found by the Sessions setter; it keeps its
        /// previous value when Sessions is set to null.
        /// </summary>
        private ISession m_audSession;
        /// <summary>
        /// Only curves recorded in this mode appear in the legend.
        /// </summary>
        protected AudioMode m_AudioMode = AudioMode.HL;

        #endregion Fields

        #region Public Constructors

        public PrintAudiogramLegendViewModel()
        {
            Name = PrintModuleResources.AUDAudiogramLegendHeader;
            GroupId = PrintElementGroupId.Aud;
            StatusText = Name;

            HasFontSize = true;
        }

        #endregion Public Constructors

        #region Public Properties

        ///<inheritdoc/>
        public override double? DefaultWidth => DefaultHalfPageWidth;

        ///<inheritdoc/>
        public override double? DefaultHeight => 135;

        ///<inheritdoc/>
        public override bool Load(bool printing)
        {
            // The base result is ignored; the return value depends only on Content.
            base.Load(printing);
            Content = new PrintAudiogramLegendView(this);
            // Created before UpdateLines because UpdateLines returns early while Lines is null.
            Lines = new ObservableCollection<AudiogramLegendItemViewModel>();
            if (Content != null)
            {
                if (!printing)
                {
                    // The settings editor is only needed on screen, not when printing.
                    SettingsView = new PrintAudiogramGraphSettingsView(this);
                }
                UpdateLines();
                return true;
            }
            return false;
        }

        [JsonIgnore]
        public ObservableCollection<AudiogramLegendItemViewModel> Lines
        {
            get => m_lines;
            // Setting Lines raises "Lines", which the override does not handle, so no rebuild
            // follows.
            set => SetProperty(value, ref m_lines);
        }

        [JsonIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;
                if (value != null)
                {
                    // Becomes null if the list has no Aud session.
                    m_audSession = value.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }

                // Each of these three notifications passes through the override, so one assignment
                // runs UpdateLines three times.
                OnPropertyChanged(nameof(Sessions));
                OnPropertyChanged(nameof(IsStengerPositive));
                OnPropertyChanged(nameof(StengerPositiveStatus));
            }
        }

        public virtual void UpdateLines()
        {
            // Notifications that arrive before Load do nothing, because Lines is still null.
            if (m_audSession == null || SettingsManager == null || Lines == null)
            {
                return;
            }

            Lines.Clear();
            // Direct cast: a matching data set of another type throws, while a missing one yields
            // null.
            var audDataSet = (AudiometryDataSet)m_audSession.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry);
            if (audDataSet == null)
            {
                return;
            }
            var settings = SettingsManager.GetSetting<AudSettings>();

            // Earside.Both keeps curves of both ears; Left, for example, keeps only left-ear
            // curves in the current AudioMode.
            var validAudiometryCurveDataForLegend = audDataSet.Where(n => (n.Earside == m_earside || m_earside == Earside.Both) && n.AudioMode == AudioMode);
            foreach (var data in validAudiometryCurveDataForLegend)
            {
                Lines.Add(CreateLegendItemViewModel(data, settings));
            }
            // Both flags are computed from Lines, so they must be refreshed after it changes.
            OnPropertyChanged(nameof(RightEarDataAvailable));
            OnPropertyChanged(nameof(LeftEarDataAvailable));
        }

        [JsonProperty]
        public AudioMode AudioMode
        {
            get => m_AudioMode;
            set => SetProperty(value, ref m_AudioMode);
        }

        /// <summary>
        /// False when Lines is null; otherwise true if any item's curve data is for the right ear.
        /// </summary>
        public bool RightEarDataAvailable => Lines?.Any(x => (x.CurveViewModel?.CurveData as IBaseAudiometryCurveData)?.Earside == Earside.Right) == true;

        public bool LeftEarDataAvailable => Lines?.Any(x => (x.CurveViewModel?.CurveData as IBaseAudiometryCurveData)?.Earside == Earside.Left) == true;

        /// <summary>
        /// False when there is no Aud session, no Stenger data set, or the test is not positive.
        /// </summary>
        public bool IsStengerPositive => (m_audSession?.FirstOrDefault(n => n.TestId == TestId.Stenger) as StengerDataSet)?.IsStengerPositive() == true;

        public string StengerPositiveStatus
        {
            get
            {
                if (!IsStengerPositive)
                {
                    return string.Empty;
                }
                // Cannot be null here, because IsStengerPositive returned true for the same
                // lookup.
                var stengerDataSet = m_audSession?.FirstOrDefault(n => n.TestId == TestId.Stenger) as StengerDataSet;
                var frequencyList = new List<int>();
                // Each Stenger entry enumerates points, and all of their frequencies are
                // collected.
                foreach (var stenger in stengerDataSet)
                {
                    frequencyList.AddRange(stenger.Select(p => p.Frequency));
                }

                if (frequencyList.Count == 0)
                {
                    return string.Empty;
                }

                var frequencyString = string.Empty;
                // Distinct keeps the first-seen order, so 1000, 2000, 1000 becomes "1000, 2000".
                foreach (var frequency in frequencyList.Distinct())
                {
                    if (!String.IsNullOrEmpty(frequencyString))
                    {
                        frequencyString += ", ";
                    }

                    frequencyString += frequency.ToString();
                }
                // Produces the status text followed by the frequencies and the hertz unit in
                // parentheses, for example "(1000, 2000 …)".
                return PrintModuleResources.StengerPositiveStatus + (string.IsNullOrEmpty(frequencyString) ? string.Empty : " (" + frequencyString + " " + Resources.Hertz + ")");
            }
        }

        #endregion Public Properties

        #region Protected Methods

        protected AudiogramLegendItemViewModel CreateLegendItemViewModel(AudiometryCurveData audData, AudSettings audSettings)
        {
            // Starts with the current FontSize; later changes reach the item through the FontSize
            // setter.
            return new AudiogramLegendItemViewModel(new AudiogramCurveViewModel(audData, audSettings))
            {
                SymbolSize = FontSize
            };
        }

        /// <summary>
        /// Lines is rebuilt before the base raises the event, so listeners already see the new
        /// items.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            switch (propertyName)
            {
                case "Earside":
                case "Sessions":
                case "IsStengerPositive":
                case "StengerPositiveStatus":
                case "AudioMode":
                    UpdateLines();

                    break;
            }
            base.OnPropertyChanged(propertyName);
        }

        #endregion Protected Methods

        public override double? FontSize
        {
            get => base.FontSize;
            set
            {
                // An unchanged size returns early, with no update and no notification.
                if (FontSize == value)
                {
                    return;
                }
                base.FontSize = value;
                if (m_lines != null)
                {
                    foreach (var line in m_lines)
                    {
                        // Reads back the value stored by the base after the assignment.
                        line.SymbolSize = FontSize;
                    }
                }

                OnPropertyChanged(nameof(FontSize));
            }
        }
    }
}
