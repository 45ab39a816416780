using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Modules.BaseModule.Views.Aud
{
    /// <summary>
    /// Interaction logic for ToneAudiometryDataEditorView.xaml
    /// </summary>
    public class ToneAudiometryDataEditorView : UserControl, IComponentConnector
    {
        internal ToneAudiometryDataEditorView root;

        public ToneAudiometryDataEditorView()
        {
            InitializeComponent();
        }

        public ToneAudiometryDataEditorView(object context)
        {
            DataContext = context;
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
            Uri resourceLocater = new Uri("/BaseModule;component/views/aud/toneaudiometrydataeditorview.xaml", UriKind.Relative);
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
                root = (ToneAudiometryDataEditorView)target;
            }
        }
        private bool _contentLoaded;
    }
}
