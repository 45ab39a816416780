/*
 * Presents one session's audiometry data as a set of legend curves for display. The constructor
 * picks the session entry whose TestId matches and wraps each of its curves in a grey legend view
 * model. It then listens to the session so that a Reset rebuilds the list and raises Curves.
 * IsShown and IsPreview both feed IsVisible, and the preview flag also drives IsHighlighted.
 * OverrideColor pushes one colour onto every curve held at that moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels.Aud;

namespace Modules.VROAModule.ViewModels
{
    public class VRASessionViewModel : PropertyChangeHelper, INotifyPropertyChanged
    {
        private readonly ISession m_session;
        private readonly AudSettings m_audSettings;
        private readonly TestId m_testId;
        private bool m_isShown;
        private Color? m_overrideColor;
        private bool m_isPreview;
        private bool m_isVisible;
        private bool m_isHighlighted;

        /// <summary>
        /// Cleared and refilled in place on a Reset rather than replaced, so Curves always returns
        /// this same list object.
        /// </summary>
        private readonly List<AudiogramLegendViewModel> m_curves = new List<AudiogramLegendViewModel>();

        internal VRASessionViewModel(ISession session, AudSettings audSettings, TestId testId, Action<ISession> viewLog)
        {
            m_session = session;
            m_audSettings = audSettings;
            m_testId = testId;
            // Takes only the first entry for this test. That entry must be a sequence of
            // AudiometryCurveData or the cast throws, and with no match the list stays empty.
            var audiogramCurves = (IEnumerable<AudiometryCurveData>)session.FirstOrDefault(n => n.TestId == testId);
            if (audiogramCurves != null)
            {
                foreach (var curve in audiogramCurves)
                {
                    // Each curve starts grey; no override colour is applied at this point.
                    m_curves.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(curve, m_audSettings, null) { Color = Colors.Gray }, null));
                }
            }

            // Only the VROA test gets a log command. For others ViewLogCommand stays
            // null.
            if (testId == TestId.VROA && viewLog != null)
            {
                ViewLogCommand = new ManualCommand(() => viewLog(m_session));
            }

            m_session.CollectionChanged += OnSessionCollectionChanged;
        }

        /// <summary>
        /// Only a Reset is handled; adds, removes and any other action leave the curve list as it
        /// was.
        /// </summary>
        private void OnSessionCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs agrs)
        {
            if (agrs.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                m_curves.Clear();
                // The constructor's test again; with no data for it left after the reset there are
                // no curves.
                var audiogramCurves = (IEnumerable<AudiometryCurveData>)m_session.FirstOrDefault(n => n.TestId == m_testId);
                foreach (var curve in audiogramCurves ?? Enumerable.Empty<AudiometryCurveData>())
                {
                    m_curves.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(curve, m_audSettings, null) { Color = Colors.Gray }, null));
                }
                OnPropertyChanged(nameof(Curves));
            }
        }

        public string Title => m_session.ToString();

        public bool IsShown
        {
            get => m_isShown;
            set
            {
                if (SetProperty(value, ref m_isShown))
                {
                    // Visible when either flag is set, so IsShown false with IsPreview true still
                    // gives IsVisible true.
                    IsVisible = m_isShown || m_isPreview;
                }
            }
        }

        public bool IsPreview
        {
            get => m_isPreview;
            set
            {
                // Both branches recompute visibility from the two flags, and highlighting follows
                // the preview state. For example, with IsShown false, setting IsPreview true makes
                // the session visible and highlighted, and setting it back to false hides it and
                // clears the highlight.
                if (SetProperty(value, ref m_isPreview))
                {
                    if (m_isPreview)
                    {
                        IsVisible = m_isShown || m_isPreview;
                        IsHighlighted = true;
                    }
                    else
                    {
                        IsVisible = m_isShown || m_isPreview;
                        IsHighlighted = false;
                    }
                }
            }
        }

        public bool IsVisible
        {
            get => m_isVisible;
            set => SetProperty(value, ref m_isVisible);
        }

        public bool IsHighlighted
        {
            get => m_isHighlighted;
            set => SetProperty(value, ref m_isHighlighted);
        }

        public IEnumerable<AudiogramLegendViewModel> Curves => m_curves;
        
        public Color? OverrideColor
        {
            get => m_overrideColor;
            set
            {
                // Assigning the current value returns at once, so no curve is touched and no
                // change is raised.
                if (m_overrideColor == value) return;
                m_overrideColor = value;
                
                foreach (var curve in m_curves)
                {
                    // A null value is passed on to the curves as well.
                    curve.AudiogramCurveViewModel.Color = m_overrideColor;
                }
                OnPropertyChanged(nameof(OverrideColor));
            }
        }

        /// <summary>
        /// Each read returns a new delegate that only forwards its argument to the IsPreview
        /// setter.
        /// </summary>
        public Action<bool> PreviewSession => isPreview =>
        {
            IsPreview = isPreview;
        };

        public System.Windows.Input.ICommand ViewLogCommand { get; }
    }
}
