/*
 * Holds a target value and an optional reference level for the reference test gain dialog, titled
 * from the localized TestId.ReferenceTestGain. In autoRun mode the default buttons are replaced by
 * OK and Cancel. OK is enabled only once RefLevel has a value.
 */
using System;
using System.Windows;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.HitModule.Views.Test;

namespace Modules.HitModule.ViewModels.Tests
{
    public class RefGainDialogViewModel : BaseDialogViewModel
    {
        private double m_target;
        private double? m_refLevel;
        public RefGainDialogViewModel(bool autoRun)
        {
            m_title = EnumLocalizationConverter.Convert(TestId.ReferenceTestGain);
            // Without autoRun the buttons set up by the base dialog are kept unchanged.
            if (autoRun)
            {
                m_buttons.Clear();
                // The predicate re-reads RefLevel, so OK stays disabled while RefLevel is null.
                m_buttons.Add(new DialogButton(ButtonType.OK, () => RefLevel != null, null));
                m_buttons.Add(new DialogButton(ButtonType.Cancel));
            }
        }

        public double Target
        {
            get => m_target;
            set => SetProperty(value, ref m_target);
        }

        public double? RefLevel
        {
            get
            {
                return m_refLevel; 
            }
            set
            {
                
                // Update runs only when SetProperty reports that the value changed; assigning the
                // same value again does not call it.
                if (SetProperty(value, ref m_refLevel))
                {
                    Update();
                }
            }
        }
        protected override FrameworkElement GenerateView()
        {
            return new RefGainDialogView();
        }
    }
}
