/*
 * Wraps one past session as an overlay entry, turning its tone-audiometry curves into gray legend
 * and curve view models. IsShown (a persistent toggle) and IsPreview (a temporary state set
 * through PreviewSession) combine into IsVisible, and preview also drives IsHighlighted; listeners
 * react to those two properties. OverrideColor recolors all curves. A Reset of the session's
 * collection rebuilds the curves, and Dispose detaches that handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Common.Config.TestSettings.Aud;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Aud
{
    public class AudiometrySessionOverlayViewModel : PropertyChangeHelper, INotifyPropertyChanged, IDisposable
    {
        private readonly ISession m_session;
        private readonly AudSettings m_audSettings;
        private bool m_isShown;
        private Color? m_overrideColor;
        private bool m_isPreview;
        private bool m_isVisible;
        private bool m_isHighlighted;
        private readonly List<AudiogramLegendViewModel> m_curves = new List<AudiogramLegendViewModel>();
        private bool m_copyToCurrentVisible = true;

        public AudiometrySessionOverlayViewModel(ISession session, AudSettings audSettings, Action<ISession> copyToCurrent)
        {
            m_session = session;
            m_audSettings = audSettings;

            // FirstOrDefault lets a session without tone data yield an empty curve list.
            var curveData = (IEnumerable<AudiometryCurveData>)session.FirstOrDefault(n => n.TestId == TestId.ToneAudiometry);
            if (curveData != null)
            {
                foreach (var curve in curveData)
                {
                    // Curves start gray; a later OverrideColor assignment, such as the
                    // controller's object initializer, recolors them.
                    m_curves.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(curve, m_audSettings, null) {
                        Color = Colors.Gray }));
                }
            }

            // Without a callback the copy action is hidden and CopyToCurrentCommand stays null.
            if (copyToCurrent == null) CopyToCurrentVisible = false;
            else CopyToCurrentCommand = new ManualCommand(() => copyToCurrent(m_session));

            m_session.CollectionChanged += OnSessionCollectionChanged;
        }

        private void OnSessionCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only a Reset rebuilds the curves; other change kinds leave them untouched.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                m_curves.Clear();
                foreach (var curve in (IEnumerable<AudiometryCurveData>)m_session.First(n => n.TestId == TestId.ToneAudiometry))
                {
                    m_curves.Add(new AudiogramLegendViewModel(new AudiogramCurveViewModel(curve, m_audSettings, null)
                    {
                        Color = Colors.Gray
                    }));
                }
                OnPropertyChanged(nameof(Curves));
            }
        }

        /// <summary>
        /// Date and time are formatted in the short patterns of the current culture.
        /// </summary>
        public string Title => m_session.CreationDate.ToShortDateString() + " " + m_session.CreationDate.ToShortTimeString();

        public bool IsShown
        {
            get => m_isShown;
            // Visible while shown or previewed: with IsShown false, starting a preview makes it
            // visible and ending the preview hides it again.
            set { if (SetProperty(value, ref m_isShown)) IsVisible = m_isShown || m_isPreview; }
        }

        public bool IsPreview
        {
            get => m_isPreview;
            set
            {
                if (SetProperty(value, ref m_isPreview))
                {
                    if (m_isPreview)
                    {
                        // A previewed session is highlighted so it stands out while it is
                        // temporarily shown.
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

        public bool CopyToCurrentVisible
        {
            get => m_copyToCurrentVisible;
            set => SetProperty(value, ref m_copyToCurrentVisible);
        }

        public IEnumerable<AudiogramLegendViewModel> Curves => m_curves;

        public Color? OverrideColor
        {
            get => m_overrideColor;
            set
            {
                if (m_overrideColor == value) return;

                m_overrideColor = value;

                // Every curve gets the same color, including null when the override is cleared.
                foreach (var curve in m_curves) curve.CurveViewModel.Color = m_overrideColor;

                OnPropertyChanged(nameof(OverrideColor));
            }
        }



        /// <summary>
        /// Each read returns a new delegate that forwards its argument to IsPreview.
        /// </summary>
        public Action<bool> PreviewSession => (isPreview) => { IsPreview = isPreview; };

        public System.Windows.Input.ICommand CopyToCurrentCommand { get; }

        public void Dispose()
        {
            // Detaching stops further session resets from rebuilding this view model's curves.
            if (m_session != null) m_session.CollectionChanged -= OnSessionCollectionChanged;
        }
    }
}
