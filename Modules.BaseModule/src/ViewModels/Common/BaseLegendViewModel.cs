/*
 * Backs one legend entry that wraps a curve's legend item view model and offers delete,
 * copy-to-opposite-ear and edit commands. The commands come from the caller, except that comment
 * editing falls back to a local command that switches comment-edit mode on. While data or comment
 * editing is on, the keyboard overrider is taken over so that Escape leaves the edit. A shared
 * timestamp stops either edit mode from starting again within 250 ms of one ending. Mouse-over
 * highlighting is passed through to the curve.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Common.Interfaces.ModuleInterface;
using Common.ElvaNia.Module.ViewModels;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;

namespace Modules.BaseModule.ViewModels.Common
{
    public class BaseLegendViewModel : PropertyChangeHelper
    {
        protected readonly LegendItemViewModel m_legendItemViewModel;
        protected bool m_isEditingData;
        protected bool m_isEditingComment;

        public BaseLegendViewModel(ICurveViewModel curveViewModel, ILegendCommands commands = null)
            : this(new LegendItemViewModel(curveViewModel), commands)
        {
        }

        /// <summary>
        /// Holds the time an edit mode last ended. Starting at construction, it also blocks edits
        /// in the first 250 ms after the view model is created.
        /// </summary>
        protected DateTime m_timer = DateTime.Now;

        public BaseLegendViewModel(LegendItemViewModel legendItemViewModel, ILegendCommands commands = null)
        {
            m_legendItemViewModel = legendItemViewModel;
            DeleteLegendItemCommand = commands?.DeleteLegendItemCommand;
            CopyToOppositeEarCommand = commands?.CopyLegendItemToOppositeEarCommand;
            EditDataCommand = commands?.EditLegendItemDataCommand;
            EditCommentCommand = commands?.EditLegendItemCommentsCommand ?? new ManualCommand(() => IsEditingComment = true);
        }

        public LegendItemViewModel LegendItemViewModel => m_legendItemViewModel;

        public ICurveViewModel CurveViewModel => m_legendItemViewModel.CurveViewModel;

        public bool IsEditingData
        {
            get => m_isEditingData;
            set
            {
                if(m_isEditingData == value)
                {
                    return;
                }

                if (value)
                {
                    // The timestamp is shared by both modes. For example, if comment editing ends
                    // at 0 ms, turning data editing on at 100 ms is ignored silently, while at 300
                    // ms it succeeds.
                    if ((DateTime.Now - m_timer).TotalMilliseconds < 250)
                    {
                        return;
                    }
                }
                else
                {
                    m_timer = DateTime.Now;
                }

                m_isEditingData = value;
                // The Escape action goes back through this setter, so leaving the edit also
                // restamps the timer and releases the keyboard.
                OverrideKeyboard(m_isEditingData, () => IsEditingData = false);
                OnPropertyChanged(nameof(IsEditingData));
            }
        }

        public bool IsEditingComment
        {
            get => m_isEditingComment;
            set
            {
                if (m_isEditingComment == value)
                {
                    return;
                }

                if (value)
                {
                    if ((DateTime.Now - m_timer).TotalMilliseconds < 250)
                    {
                        return;
                    }
                }
                else
                {
                    m_timer = DateTime.Now;
                }

                m_isEditingComment = value;
                // Same keyboard takeover as data editing, with Escape clearing the comment-edit
                // flag instead.
                OverrideKeyboard(m_isEditingComment, () => IsEditingComment = false);
                OnPropertyChanged(nameof(IsEditingComment));
            }
        }

        protected void OverrideKeyboard(bool doOverride, Action escAction = null)
        {
            var keyBoardOverrider = SeldavexServiceProvider.Resolve<IKeyboardOverrider>();
            // Without a registered overrider, editing still toggles, but no keyboard takeover or
            // Escape handling happens.
            if (keyBoardOverrider == null) return;

            if (doOverride)
            {
                // While editing, both handlers return false for every key. Only the first
                // non-repeated Escape press runs the exit action.
                keyBoardOverrider.OverrideKeyUp = (key) => false;
                keyBoardOverrider.OverrideKeyDown = (key, repeat) =>
                {
                    if (!repeat && key.Key == System.Windows.Input.Key.Escape)
                    {
                        escAction?.Invoke();
                    }

                    return false;
                };
                keyBoardOverrider.Stop = true;
                keyBoardOverrider.PreviewMode = false;
            }
            else
            {
                // Leaving edit mode writes fixed values back (Stop off, handlers cleared, preview
                // mode on) rather than any values the overrider had before.
                keyBoardOverrider.Stop = false;
                keyBoardOverrider.OverrideKeyDown = null;
                keyBoardOverrider.OverrideKeyUp = null;
                keyBoardOverrider.PreviewMode = true;
            }
        }

        public ICommand EditCommentCommand { get; }
        public ICommand EditDataCommand { get; }

        public ICommand DeleteLegendItemCommand { get; }

        public ICommand CopyToOppositeEarCommand { get; }

        /// <summary>
        /// Each read returns a new delegate that sets or clears the curve's highlight and does
        /// nothing when there is no curve.
        /// </summary>
        public Action<bool> IsMouseOverAction
        {
            get
            {
                return (isMouseOver) =>
                {
                    if (m_legendItemViewModel?.CurveViewModel != null)
                    {
                        m_legendItemViewModel.CurveViewModel.IsHighlighted = isMouseOver;
                    }
                };
            }
        }
    }

}
