/*
 * Code-behind for the tone audiometry data editor view, with two constructors: one takes the data
 * context as an argument, and the other leaves it to be inherited or set later.
 */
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
    public partial class ToneAudiometryDataEditorView : UserControl, IComponentConnector
    {
        public ToneAudiometryDataEditorView()
        {
            InitializeComponent();
        }

        public ToneAudiometryDataEditorView(object context)
        {
            // Set before InitializeComponent so that bindings built while the XAML loads see this
            // context from the start.
            DataContext = context;
            InitializeComponent();
        }
    }
}
