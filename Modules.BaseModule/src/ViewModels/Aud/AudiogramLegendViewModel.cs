/*
 * Builds the legend for one audiogram curve and a lazily created editor for that curve's data
 * points. The legend passes the curve view model to its base as a legend item and keeps it to seed
 * the editor. The editor filters a shared list of test frequencies, dropping those above 8000
 * unless the curve already has such points or high frequencies are requested, and turns each
 * visible frequency into a point editor on the same curve data. The legend's ShowHighFrequencies
 * flag is stored first and forwarded to the editor once the editor exists.
 */
using System.Linq;

using Common.Icons;
using Common.Localization.Properties;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Modules.BaseModule.ViewModels.Common;

namespace Modules.BaseModule.ViewModels.Aud
{
    public class AudiogramLegendViewModel : BaseLegendViewModel
    {
        private readonly AudiogramCurveViewModel m_audiogramCurveViewModel;
        /// <summary>
        /// Stays null until AudiometryCurveDataEditorViewModel is first read, so the setter below
        /// must check it before forwarding.
        /// </summary>
        AudiometryCurveDataEditorViewModel m_audiometryCurveDataEditorViewModel;

        #region Constructors

        /// <summary>
        /// The same curve view model feeds both the base legend item and the editor; commands may
        /// be left null.
        /// </summary>
        public AudiogramLegendViewModel(AudiogramCurveViewModel audiogramCurveViewModel, ILegendCommands commands = null)
            : base(new AudiogramLegendItemViewModel(audiogramCurveViewModel), commands)
        {
            m_audiogramCurveViewModel = audiogramCurveViewModel;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Property to get the audiogram curve view model.
        /// </summary>
        public AudiogramCurveViewModel AudiogramCurveViewModel
        {
            get {return m_audiogramCurveViewModel;}
        }

        public AudiogramLegendItemViewModel AudiogramLegendItem
        {
            // The as cast yields null if the base holds a legend item of another type.
            get { return LegendItemViewModel as AudiogramLegendItemViewModel; }
        }

        public AudiometryCurveDataEditorViewModel AudiometryCurveDataEditorViewModel
        {
            get
            {
                if (m_audiometryCurveDataEditorViewModel == null)
                {
                    // Created lazily on first access and seeded with the current flag; later flag
                    // changes are pushed through the setter below.
                    m_audiometryCurveDataEditorViewModel = 
                        new AudiometryCurveDataEditorViewModel(m_audiogramCurveViewModel.AudiometryCurveData)
                        {
                            ShowHighFrequencies = m_showHighFrequencies
                        };
                }

                return m_audiometryCurveDataEditorViewModel;
            }
        }


        #region Hack - High Frequencies

        /// <summary>
        /// Starts false, so an editor created before any set shows only frequencies up to 8000
        /// unless its data holds higher ones.
        /// </summary>
        private bool m_showHighFrequencies;

        public bool ShowHighFrequencies
        {
            get { return m_showHighFrequencies; }
            set
            {
                // When SetProperty returns false, nothing is raised here and nothing is forwarded
                // to the editor.
                if (!SetProperty(value, ref m_showHighFrequencies, "ShowHighFrequencies")) 
                    return;

                // Before the editor exists the flag is only stored, and it is applied when the
                // editor is created.
                if (m_audiometryCurveDataEditorViewModel != null)
                    m_audiometryCurveDataEditorViewModel.ShowHighFrequencies = m_showHighFrequencies;
            }
        }

        #endregion

        #endregion        
    }

    public class AudiometryCurveDataEditorViewModel
    {        
        #region Data Members

        private readonly AudiometryCurveData m_audiometryCurveData;
        private readonly ConverterObservableCollection<int, AudometryDataPointEditorViewModel> m_allPoints;
        private readonly string m_description;

        #endregion


        /// <summary>
        /// Shared by every editor instance; the filter hides entries above 8000 unless high
        /// frequencies are present or requested.
        /// </summary>
        static readonly ObservableCollection<int> m_allFrequencies = new ObservableCollection<int>
        {
            125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 9000, 10000,
            11200, 12500, 14000, 16000            
        };

        readonly FilteredObservableCollection<int> m_frequencies;

        bool m_showHighFrequencies = false;

        public AudiometryCurveDataEditorViewModel(AudiometryCurveData audiometryCurveData)
        {
            m_audiometryCurveData = audiometryCurveData;

            // The predicate is evaluated again on each Update, so it reads the current flag and
            // data: with the flag false and no point above 8000, 11 of the 17 frequencies pass;
            // one point at 10000 lets all 17 through.
            m_frequencies = new FilteredObservableCollection<int>(m_allFrequencies, 
                (f) => (HaveHighFrequencies || m_showHighFrequencies || f <= 8000));
            // Each frequency that passes becomes a point editor over the same curve data, so
            // AllPoints follows the filtered list.
            m_allPoints = new ConverterObservableCollection<int, AudometryDataPointEditorViewModel>(m_frequencies,
                (f) => new AudometryDataPointEditorViewModel(f, m_audiometryCurveData));
            
            // The description is built by appending ", " and a part: ear side, then threshold
            // type, then the transducer name only for Acceleration, then the aided text only when
            // IsAided.
            m_description = m_audiometryCurveData.Earside.ToString();
            m_description += ", " + audiometryCurveData.ThresholdType.ToString();

            // Description returns m_description, so this appends to the text built so far.
            if (audiometryCurveData.ThresholdType == ThresholdType.Acceleration)
                m_description = Description + ", " + audiometryCurveData.TransducerName;

            if (m_audiometryCurveData.IsAided)
                m_description = Description + ", " + Resources.Aided_String;
        }


        #region Properties

        public IObservableCollection<AudometryDataPointEditorViewModel> AllPoints
        {
            get { return m_allPoints;  }
        }

        public AudiometryCurveData AudiometryCurveData
        {
            get {return m_audiometryCurveData;}
        }

        public string Description
        {
            get { return m_description;  }
        }

        public bool HaveHighFrequencies
        {
            get
            {
                var curveData = m_audiometryCurveData;

                if (curveData == null)
                    return false;

                // A single point above 8000 is enough to make this true, which keeps the high
                // frequencies in the filtered list whatever the flag says.
                return curveData.Any(d => d.Frequency > 8000);
            }
        }

        /// <summary>
        /// Reads true whenever the data contains points above 8000, even when the stored flag is
        /// false.
        /// </summary>
        public bool ShowHighFrequencies 
        {
            get { return m_showHighFrequencies || HaveHighFrequencies; }
            set
            {
                // An unchanged value returns here without re-running the filter.
                if (m_showHighFrequencies == value)
                    return;

                m_showHighFrequencies = value;
                // Re-runs the filter so the frequency list, and with it AllPoints, grows or
                // shrinks to match the new flag.
                m_frequencies.Update();
            }
        }

        #endregion
    }
}
