/*
 * Provides the ABLB graph as a print element of the Aud group. It defaults to half the page width
 * by 430 and to both earsides, with ear swapping turned off. The element itself is passed as the
 * IAblbDataViewModel of an AblbGraphViewModel, so the graph can reach AblbCurveData, AudSettings
 * and the curve collections from here. Load, an earside change and a new Sessions list each lead
 * to UpdateAudogramCurves, and Load and an earside change first rebuild the graph view.
 * Serialization is opt-in for JSON and no member here is marked for it, while the collection and
 * settings properties are also kept out of XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Ablb;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Ablb;
using Common.Print.Views.Standard;
using Common.ElvaNia.Module.ViewModels.Aud.Ablb;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.Views.Aud.Ablb;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.Ablb
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public partial class PrintAblbViewModel : PrintElementEarsideViewModel, IAblbDataViewModel
    {
        private AudSettings m_audSettings;
        private AblbGraphView m_audiogramView;
        private ISession m_audSession;
        private AblbCurveData m_ablbCurveData;
        /// <summary>
        /// Both collections are created once and never replaced, so bound views see changes through
        /// the collection itself rather than through a new reference.
        /// </summary>
        private readonly IObservableCollection<AudiogramCurveViewModel> m_audiogramCurveViewModels =
            new AsyncObservableCollection<AudiogramCurveViewModel>();
        private readonly IObservableCollection<AudiogramCurveViewModel> m_overlayAudiogramCurveViewModels =
            new AsyncObservableCollection<AudiogramCurveViewModel>();

        public PrintAblbViewModel()
        {
            m_canSwapEarsides = false;
            m_earside = Earside.Both;

            Name = PrintModuleResources.ABLBGraphHeader;
            GroupId = PrintElementGroupId.Aud;
            StatusText = Name;
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public override double? DefaultHeight => 430;

        /// <summary>
        /// Builds a new view model and view on each call for the current m_earside, with printing
        /// mode on. Because the earside is handed over at construction, an earside change needs
        /// this rebuild before the curves are refreshed.
        /// </summary>
        private void UpdateGraphView()
        {
            m_audiogramView = new AblbGraphView(new AblbGraphViewModel(m_earside, this, null)
            {
                IsPrinting = true
            });
            Content = m_audiogramView;
        }

        /// <summary>
        /// Always returns true, ignoring the result of base.Load. The settings are read before the
        /// graph is built so AudSettings is set by then, and the empty settings view is only
        /// created when not printing.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            m_audSettings = SettingsManager.GetSetting<AudSettings>();
            UpdateGraphView();
            UpdateAudogramCurves();

            if (Content != null && !printing)
            {
                SettingsView = new EmptyElementSettingsView();
            }
            return true;
        }

        public AblbCurveData AblbCurveData
        {
            get => m_ablbCurveData;
            set => SetProperty(value, ref m_ablbCurveData);
        }
        [XmlIgnore]
        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => m_audiogramCurveViewModels;

        [XmlIgnore]
        public IObservableCollection<AudiogramCurveViewModel> OverlayAudiogramCurveViewModels =>
            m_overlayAudiogramCurveViewModels;

        [XmlIgnore]
        public AudSettings AudSettings => m_audSettings;

        /// <summary>
        /// The graph view is rebuilt first so that it uses the new earside, then the curves are
        /// refreshed.
        /// </summary>
        protected override void OnEarsideChanged()
        {
            UpdateGraphView();
            UpdateAudogramCurves();
        }

        [CloneIgnore]

        [XmlIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;

                if (Sessions != null)
                {
                    // A null list leaves the earlier session in place, but the curves are still
                    // refreshed.
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }

                UpdateAudogramCurves();
            }
        }
    }
}
