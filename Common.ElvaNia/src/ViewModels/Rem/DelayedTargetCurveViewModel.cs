/*
 * Defers target recalculation: when DelayedCalculation is true, each CalculateTarget request goes
 * through one lazily created dispatcher operation that later runs the base calculation. When it is
 * false, the base calculation runs at once.
 */
using System.Windows.Threading;
using Seldavex.MvvmTools.Services;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;


namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public class DelayedTargetCurveViewModel : TargetCurveViewModel
    {
        public bool DelayedCalculation { get; set; } = true;
        private SingleDispatcherOperation m_targetUpdater;


        public DelayedTargetCurveViewModel(FittingCurveType fittingCurveType, ITargetCalculator targetCalculator, int inputLevel, Earside earside, bool isCurrentLevel, bool addInputLevel = false) 
            : base(fittingCurveType, targetCalculator, inputLevel, earside, isCurrentLevel, addInputLevel)
        {
        }


        protected override void CalculateTarget()
        {
            // Suppressed curves skip both the deferred path and the immediate path.
            if (IsSuppressed)
                return;

            if (DelayedCalculation)
            {
                // Created on first use and reused for every later request; the lambda calls the
                // base implementation, because calling this override would only schedule the
                // operation again.
                m_targetUpdater ??= new SingleDispatcherOperation(() =>
                    {
                        base.CalculateTarget();
                    }
                    , DispatcherPriority.Normal);

                m_targetUpdater.BeginInvoke();
            }
            else
            {
                base.CalculateTarget();
            }
                
        }
    }
}
