/*
 * Shows a real-ear curve and keeps its processor in step with the data. The constructor builds a
 * RemCurveProcessor from the curve points and the optional base-gain points, and seeds TargetLevel
 * from the conditions' signal level. It also subscribes to three PropertyChanged sources. Point
 * changes are pushed into the processor, signal-level changes update TargetLevel, and the
 * processor's TargetLevel changes are raised again on this view model. Dispose removes these
 * handlers and disposes the processor before the base cleanup.
 */
using System.ComponentModel;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers;


namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public class ReXrCurveViewModel : RemCurveViewModel
    {
        private readonly RemCurveData m_remCurveData;
        private TestId m_testId;

        /// <summary>
        /// TestId.Undefined gives a null name; any other id uses its short string as the name.
        /// </summary>
        public ReXrCurveViewModel(RemCurveData remCurveData, RemCurveType curveType, Earside earside, TestId testId, InterpolationMethod interpolate = InterpolationMethod.Loglinear, int smoothIndex = 0, RemCurveData baseGainData = null)
            : this(remCurveData, curveType, earside, testId == TestId.Undefined ? null : testId.ToShortString(), interpolate, smoothIndex, baseGainData)
            {
                // Runs after the chained constructor has finished, so TestId is still unassigned
                // while that constructor performs the first calculation.
                m_testId = testId;
            }


        public ReXrCurveViewModel(RemCurveData remCurveData, RemCurveType curveType, Earside earside, string name, InterpolationMethod interpolate = InterpolationMethod.Loglinear, int smoothIndex = 0, RemCurveData baseGainData = null)
            : base(earside, name, interpolate, smoothIndex)
        {
            m_remCurveData = remCurveData;

            // baseGainData is optional; without it the processor receives null base-gain points.
            CurveProcessor = new RemCurveProcessor(
                interpolate
                , smoothIndex
                , curveType
                , remCurveData?.Points
                , baseGainData?.Points);

            // Subscribed before TargetLevel is assigned below, so a TargetLevel notification
            // raised by the processor during that assignment is forwarded as well.
            CurveProcessor.PropertyChanged += OnCurveProcessorPropertyChanged;

            CurveType = curveType;
            // Missing conditions or signal level is treated as 0 for the target level.
            TargetLevel = m_remCurveData.Conditions?.SignalLevel ?? 0.0;
            
            m_remCurveData.PropertyChanged += OnRemCurveDataPropertyChanged;
            // Conditions may be null; signal-level changes are then not observed, and Dispose
            // repeats the same check when unsubscribing.
            if (m_remCurveData.Conditions != null)
                m_remCurveData.Conditions.PropertyChanged += OnCurveConditionsPropertyChanged;

            
            // RIC curves get a line thickness of 1; every other curve type gets 2.
            m_lineThickness = CurveType == RemCurveType.RIC ? 1 : 2;
            
            //-- trigger calculation on creation
            CurveProcessor.Calculate();
        }

        public TestId TestId
        {
            get => m_testId;
            set => m_testId = value;
        }


        private void OnCurveConditionsPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(RemCurveConditions.SignalLevel):
                    // A SignalLevel that changes to null sets the target level to 0.0.
                    TargetLevel = m_remCurveData.Conditions.SignalLevel ?? 0.0;
                    break;
            }
        }


        private void OnRemCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(RemCurveData.Points):
                    // On each Points notification, the processor gets the data's current Points
                    // collection.
                    CurveProcessor.RemDataPoints = m_remCurveData.Points;
                    break;
            }
        }


        /// <summary>
        /// The value lives in the processor; this view model learns of changes only through
        /// OnCurveProcessorPropertyChanged.
        /// </summary>
        public double TargetLevel
        {
            get 
                => CurveProcessor.TargetLevel;

            set 
                => CurveProcessor.TargetLevel = value;
        }


        private void OnCurveProcessorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // Only TargetLevel notifications are forwarded; other processor property changes
                // are ignored here.
                case nameof(TargetLevel):
                    OnPropertyChanged(nameof(TargetLevel));
                    break;
            }
        }


        public override BaseRemCurveData BaseRemCurveData => m_remCurveData;

        public RemCurveData RemCurveData => m_remCurveData;


        public override void Dispose()
        {
            // Detaching the handlers stops the data objects from calling into this view model
            // after disposal.
            if (m_remCurveData != null)
            {
                m_remCurveData.PropertyChanged -= OnRemCurveDataPropertyChanged;
                if (m_remCurveData.Conditions != null)
                    m_remCurveData.Conditions.PropertyChanged -= OnCurveConditionsPropertyChanged;
            }

            if (CurveProcessor != null)
            {
                CurveProcessor.PropertyChanged -= OnCurveProcessorPropertyChanged;
                // The property is cleared after disposal, so the null check skips it on a repeated
                // Dispose.
                CurveProcessor.Dispose();
                CurveProcessor = null;
            }

            base.Dispose();
        }
    }
}
