using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Common.SuiteTools;
using Modules.BaseModule.ViewModels;

namespace Modules.BaseModule.Views.Aud
{
    /// <summary>
    /// Interaction logic for ToneAudiometryOverlaysSidePanel.xaml
    /// </summary>
    public class ToneAudiometryOverlaysSidePanel : UserControl, IComponentConnector
    {
        public ToneAudiometryOverlaysSidePanel(object context)
        {
            DataContext = context;
            InitializeComponent();
        }

        public ToneAudiometryOverlaysSidePanel()
        {
            InitializeComponent();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Uri resourceLocater = new Uri("/BaseModule;component/views/aud/toneaudiometryoverlayssidepanel.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId != 1)
            {
                _contentLoaded = true;
            }
            else
            {
                OverlaySettings = (StackPanel)target;
            }
        }
        internal StackPanel OverlaySettings;
        private bool _contentLoaded;
    }
}
