/*
 * Provides the ABLB legend as a print element of the Aud group. Its name and status text are the
 * legend header, and its default size is half the page width by 430. Load reads the AudSettings,
 * builds a PrintAblbLegendView bound to this view model and then calls UpdateAblbCurves. Replacing
 * Sessions picks the first session whose module is Aud and calls UpdateAblbCurves again, so the
 * curves follow whichever sessions were set last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public partial class PrintAblbLegendViewModel : PrintElementEarsideViewModel, IAblbDataViewModel
    {
        private AudSettings m_audSettings;
        private ISession m_audSession;
        private AblbCurveData m_ablbDataCurve;

        public PrintAblbLegendViewModel()
        {
            Name = PrintModuleResources.ABLBLegendHeader;
            GroupId = PrintElementGroupId.Aud;
            StatusText = Name;
        }

        public override double? DefaultWidth => DefaultHalfPageWidth;

        public override double? DefaultHeight => 430;

        /// <summary>
        /// Always returns true, and the result of base.Load is not used. The settings are read
        /// before the view and curves are built, so AudSettings already holds them by then. The
        /// empty settings view is only created for on-screen editing, never while printing.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            m_audSettings = SettingsManager.GetSetting<AudSettings>();
            UpdateLegendView();
            UpdateAblbCurves();

            if (Content != null && !printing)
            {
                SettingsView = new EmptyElementSettingsView();
            }

            return true;
        }

        private void UpdateLegendView()
        {
            Content = new PrintAblbLegendView(this);
        }

        public AblbCurveData AblbCurveData
        {
            get => m_ablbDataCurve;
            set => SetProperty(value, ref m_ablbDataCurve);
        }

        public IObservableCollection<AudiogramCurveViewModel> AudiogramCurveViewModels => throw new NotSupportedException();

        public AudSettings AudSettings => m_audSettings;

        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            // When the new list is null, the session found earlier stays in m_audSession, but the
            // curves are still refreshed.
            set
            {
                base.Sessions = value;

                if (Sessions != null)
                {
                    m_audSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
                }

                UpdateAblbCurves();
            }
        }
    }
}
