/*
 * Builds a legend text for a set of target curves. The text is the localized fitting type of the
 * first target that has a calculator and frequencies, followed by the distinct input levels in
 * ascending order, each with the localized dB unit and joined by commas. Without targets, or
 * without a qualifying target, the description is null.
 */
using RC = Common.Localization.Properties.Resources;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.SuiteTools;
using System.Collections.Generic;
using System.Linq;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public class TargetLegendItemViewModel : LegendItemViewModel
    {
        private readonly IList<ITargetCurveViewModel> m_targets;
      
        public TargetLegendItemViewModel(IList<ITargetCurveViewModel> targets)
        {
            m_targets           = targets;

            UpdateDescription();
        }

        private string MakeDescription()
        {
            var target                      = default(string);
            var presentationLevels          = default(List<int>); // performance optimization: initialise only when needed

            if (m_targets != null && m_targets.Count > 0)
            {
                foreach (var m_target in m_targets)
                {
                    // The name is taken once; later targets only add levels.
                    if (string.IsNullOrEmpty(target) && m_target.TargetCalculator != null && m_target.Frequencies != null)
                    {
                        target              = SuiteProps.ResourceEnumString(m_target.TargetCalculator.FittingType, false);
                    }

                    // Levels are collected only from the target that supplied the name onward. For
                    // example, targets at 50 with no calculator, then 65 and 80, yield 65 and 80.
                    if (target != null)
                    {
                        if (presentationLevels == null)
                        {
                            presentationLevels = new List<int>();
                        }

                        // Duplicates are skipped, so each input level appears once.
                        if (!presentationLevels.Any(l => l == m_target.InputLevel))
                        {
                            presentationLevels.Add(m_target.InputLevel);
                        }
                    }
                }
            }

            if (presentationLevels != null && presentationLevels.Count > 0 && target != null)
            {
                target += ":\u2009";  // punctuation space

                string targetLevels     = null;
                // Levels are sorted ascending and separated by ", "; the first level gets no
                // leading separator.
                foreach (var presentationLevel in presentationLevels.OrderBy(n => n))
                {
                    // items are separated by comma and spacees with the first ",". e.g. "85 dB, 72 dB"

                    if (!string.IsNullOrEmpty(targetLevels))
                    {
                        targetLevels    += ", ";
                    }

                    // value separated from unit by punctuation space \u2009
                    targetLevels        += $"{presentationLevel}\u2009{RC.dB}";
                }

                return target + targetLevels;
            }
            else
            {
                return target;
            }
        }

        protected override void UpdateDescription()
        {
            Description = MakeDescription();
        }
    }
}
