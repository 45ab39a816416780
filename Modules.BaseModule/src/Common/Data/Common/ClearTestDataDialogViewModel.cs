/*
 * View model for a confirmation dialog about clearing test data, with a localized title, a
 * garbage-can icon and Clear and Cancel buttons. ShowClearAll controls whether the ClearAll option
 * is offered, and Close folds that choice into the button type the dialog returns.
 */
using Modules.BaseModule.Views.Common;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Common.Icons;
using Common.SuiteTools;

using System.Windows;

namespace Common.Data.Common
{
    public class ClearTestDataDialogViewModel : BaseDialogViewModel
    {
        bool m_showClearAll;
        bool m_clearAll;

        public ClearTestDataDialogViewModel(bool showClearAll, string title = null)
        {
            m_showClearAll = showClearAll;

            Title = SuiteProps.ResourceString("Clear_data");
            Icon = new GarbageCanIcon();
            // The base class's default buttons are removed first, so the dialog shows only Clear,
            // then Cancel.
            Buttons.Clear();
            Buttons.Add(new DialogButton(ButtonType.Clear));
            Buttons.Add(new DialogButton(ButtonType.Cancel));
        }

        #region Public properties

        public bool ShowClearAll
        {
            get => m_showClearAll;
            set => SetProperty(value, ref m_showClearAll);
        }

        public bool ClearAll
        {
            get => m_clearAll;
            set => SetProperty(value, ref m_clearAll);
        }

        #endregion

        #region BaseDialogViewModel members

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            // For a button that IsOK accepts, a checked ClearAll reports ButtonType.ClearAll
            // instead, so callers learn the scope of the clear from the result alone; other
            // buttons pass through unchanged.
            if (buttonType.IsOK())
                base.Close(ClearAll ? ButtonType.ClearAll : buttonType);
            else
                base.Close(buttonType);
        }

        protected override FrameworkElement GenerateView() => new ClearTestDataDialogView(this);

        #endregion
    }
}
