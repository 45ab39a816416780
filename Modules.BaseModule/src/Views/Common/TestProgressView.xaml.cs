/*
 * Progress display control that exposes five dependency properties for its layout and look, each
 * with a default, and clears a clicked info text block. The CLR properties only wrap GetValue and
 * SetValue, so values set by XAML, styles or bindings go to the same storage the wrappers read.
 */
using System;
using Common.SuiteTools;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Modules.BaseModule.Views.Common
{
    public partial class TestProgressView : UserControl, IComponentConnector
    {
        /// <summary>
        /// Registered without metadata, so the default is false.
        /// </summary>
        private static readonly DependencyProperty CenterInfoTextProperty =
            DependencyProperty.Register(nameof(CenterInfoText), typeof(bool), typeof(TestProgressView));

        /// <summary>
        /// The default font size is 12 unless a caller sets another value.
        /// </summary>
        private static readonly DependencyProperty ProgressFontSizeProperty =
            DependencyProperty.Register(nameof(ProgressFontSize), typeof(double), typeof(TestProgressView), new PropertyMetadata(12d));

        private static readonly DependencyProperty ProgressBorderThicknessProperty =
            DependencyProperty.Register(nameof(ProgressBorderThickness), typeof(Thickness), typeof(TestProgressView), new PropertyMetadata(new Thickness(1)));

        /// <summary>
        /// The brush is looked up once, when the type's static fields are initialized, and that
        /// single default instance is shared by every control that does not set its own.
        /// </summary>
        private static readonly DependencyProperty ProgressForegroundProperty =
            DependencyProperty.Register(nameof(ProgressForeground), typeof(Brush), typeof(TestProgressView), new PropertyMetadata(SuiteProps.ResourceBrush("HighlightBrush")));

        /// <summary>
        /// The default opacity is 0.4, which is 40 percent opaque.
        /// </summary>
        private static readonly DependencyProperty ProgressOpacityProperty =
            DependencyProperty.Register(nameof(ProgressOpacity), typeof(double), typeof(TestProgressView), new PropertyMetadata(0.4d));

        public TestProgressView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a TextBlock sender has its text cleared, and any other sender is left unchanged.
        /// The handler does not mark the event as handled.
        /// </summary>
        internal void OnInfoTextMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBlock tb)
            {
                tb.Text = null;
            }
        }

        public bool CenterInfoText
        {
            get => (bool)GetValue(CenterInfoTextProperty);
            set => SetValue(CenterInfoTextProperty, value);
        }

        public double ProgressFontSize
        {
            get => (double)GetValue(ProgressFontSizeProperty);
            set => SetValue(ProgressFontSizeProperty, value);
        }

        public Thickness ProgressBorderThickness
        {
            get => (Thickness)GetValue(ProgressBorderThicknessProperty);
            set => SetValue(ProgressBorderThicknessProperty, value);
        }

        public Brush ProgressForeground
        {
            get => (Brush)GetValue(ProgressForegroundProperty);
            set => SetValue(ProgressForegroundProperty, value);
        }

        public double ProgressOpacity
        {
            get => (double)GetValue(ProgressOpacityProperty);
            set => SetValue(ProgressOpacityProperty, value);
        }
    }
}
