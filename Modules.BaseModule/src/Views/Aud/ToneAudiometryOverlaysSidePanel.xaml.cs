/*
 * Code-behind for the tone audiometry overlays side panel, with two constructors: one takes the
 * data context as an argument, and the other relies on it being inherited or assigned afterwards.
 */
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
    public partial class ToneAudiometryOverlaysSidePanel : UserControl, IComponentConnector
    {
        public ToneAudiometryOverlaysSidePanel(object context)
        {
            // Assigned ahead of InitializeComponent so that bindings created as the XAML loads
            // resolve against it straight away.
            DataContext = context;
            InitializeComponent();
        }

        public ToneAudiometryOverlaysSidePanel()
        {
            InitializeComponent();
        }
    }
}
