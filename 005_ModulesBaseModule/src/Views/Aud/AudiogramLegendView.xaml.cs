using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Modules.BaseModule.ViewModels;
using System.Windows.Threading;

namespace Modules.BaseModule.Views.Aud
{
    /// <summary>
    /// Interaction logic for AudiogramLegendView.xaml
    /// </summary>
    public class AudiogramLegendView : UserControl, IComponentConnector
    {
        internal AudiogramLegendView Root;

        public AudiogramLegendView()
        {
            InitializeComponent();
        }

        private void EditComment_OnOpened(object sender, EventArgs e)
        {
            CommentTextBox.Focus();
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
            Uri resourceLocater = new Uri("/BaseModule;component/views/aud/audiogramlegendview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCode]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    Root = (AudiogramLegendView)target;
                    return;

                case 2:
                    BackgroundBorder = (Border)target;
                    return;

                case 3:
                    Icons = (StackPanel)target;
                    return;

                case 4:
                    EditComment = (System.Windows.Controls.Primitives.Popup)target;
                    EditComment.Opened += EditComment_OnOpened;
                    return;

                case 5:
                    CommentTextBox = (TextBox)target;
                    return;

                default:
                    _contentLoaded = true;
                    return;
            }
        }
        internal Border BackgroundBorder;
        internal StackPanel Icons;
        internal System.Windows.Controls.Primitives.Popup EditComment;
        internal TextBox CommentTextBox;
        private bool _contentLoaded;
    }
}
