/*
 * Builds a frequency table for the SISI test in code and keeps it in step with a
 * SisiTestViewModel. The constructor adds one grid column per frequency: a label in row 0, a
 * bordered left-ear cell in row 1 and a right-ear cell in row 2. Each ear cell shows
 * "detections/presentations", bound to that ear's data curve. Setting the SisiTestViewModel
 * dependency property subscribes to property changes on the view model and on its AudViewModel. It
 * then fills both rows and highlights the current cell. Clicking a cell while no test runs selects
 * that ear and frequency.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Common.Data.Aud.Sisi;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;
using Modules.AudModule.ViewModels.Sisi;

namespace Modules.AudModule.Views.Sisi
{
    /// <summary>
    /// Interaction logic for SisiTableControl.xaml
    /// </summary>
    public partial class SisiTableControl : UserControl
    {
        /// <summary>
        /// Frequency order sets the column order: index i in this list matches grid column i + 1,
        /// entry i of each cell list and entry i of each data curve.
        /// </summary>
        private readonly IList<int> m_frequencies = AudConstants.Frequencies;

        /// <summary>
        /// Row-1 (left ear) text blocks in frequency order; the click handler and the highlight
        /// find cells by their index here.
        /// </summary>
        private readonly List<TextBlock> m_leftTextBoxs = new List<TextBlock>();

        private readonly List<TextBlock> m_rightTextBoxs = new List<TextBlock>();

        public SisiTableControl()
        {
            InitializeComponent();
            // Column 0 is not filled by this loop, so frequencies start at column 1.
            int column = 1;
            foreach (int frequency in m_frequencies)
            {
                var frequencyTextBlock = new TextBlock() { Text = frequency + "Hz", MinWidth = 40, TextAlignment = TextAlignment.Center };
                Grid.Children.Add(frequencyTextBlock);
                Grid.SetColumn(frequencyTextBlock, column);

                // `as` yields null when the resource is not a Brush, and the border then falls
                // back to black.
                var border = FindResource("ForegroundBrush") as Brush ?? Brushes.Black;

                var leftBorder = new Border { BorderBrush = border, BorderThickness = new Thickness(1) };
                // The handler goes on the Border, so `sender` is the border and the handler reads
                // its Child to find the cell.
                leftBorder.MouseDown += LeftBorderOnMouseDown;
                var leftTextBlock = new TextBlock() { TextAlignment = TextAlignment.Center };
                leftBorder.Child = leftTextBlock;
                Grid.Children.Add(leftBorder);
                Grid.SetColumn(leftBorder, column);
                Grid.SetRow(leftBorder, 1);
                m_leftTextBoxs.Add(leftTextBlock);

                var rightBorder = new Border { BorderBrush = border, BorderThickness = new Thickness(1) };
                rightBorder.MouseDown += RightBorderOnMouseDown;
                var rightTextBlock = new TextBlock() { TextAlignment = TextAlignment.Center };
                rightBorder.Child = rightTextBlock;
                Grid.Children.Add(rightBorder);
                Grid.SetColumn(rightBorder, column);
                Grid.SetRow(rightBorder, 2);
                m_rightTextBoxs.Add(rightTextBlock);                
                column++;
            }
        }

        private void LeftBorderOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            // Clicks are ignored while the test runs, so ear and frequency cannot change mid-test.
            if (SisiTestViewModel.IsRunning)
                return;

            // The clicked cell's position in the list is also its frequency's index; for example,
            // the third left cell gives index 2, which selects the third frequency.
            int index = m_leftTextBoxs.IndexOf((TextBlock) ((Border)sender).Child);
            // Earside is set before Frequency, and each change can move the highlight through the
            // property-change handlers.
            SisiTestViewModel.AudViewModel.Earside = Earside.Left;
            SisiTestViewModel.Frequency = m_frequencies[index];
        }

        private void RightBorderOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (SisiTestViewModel.IsRunning)
                return;

            int index = m_rightTextBoxs.IndexOf((TextBlock)((Border)sender).Child);
            SisiTestViewModel.AudViewModel.Earside = Earside.Right;            
            SisiTestViewModel.Frequency = m_frequencies[index];              
        }

        /// <summary>
        /// Defaults to null; the change callback does the wiring when a view model is assigned.
        /// </summary>
        public static readonly DependencyProperty SisiTestViewModelProperty = DependencyProperty.Register("SisiTestViewModel", typeof(SisiTestViewModel), typeof(SisiTableControl), new PropertyMetadata(null, OnPropertyChangedCallback));

        internal SisiTestViewModel SisiTestViewModel
        {
            get { return (SisiTestViewModel)GetValue(SisiTestViewModelProperty); } // returns the property value
            set { SetValue(SisiTestViewModelProperty, value); }
        }

        private static void OnPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            //called when changed to set ViewModel property
            var view = dependencyObject as SisiTableControl;
            if (view is null) return;
            // Only a non-null SisiTestViewModel is handled; assigning null leaves the table and
            // its subscriptions as they are.
            if (dependencyPropertyChangedEventArgs.NewValue is SisiTestViewModel vm)
            { 
                view.SisiTestViewModel = vm;
                vm.PropertyChanged += view.OnSisiTestViewModelOnPropertyChanged;
                // Earside lives on the nested AudViewModel, so its changes are watched there as
                // well.
                vm.AudViewModel.PropertyChanged += view.OnAudViewModelOnPropertyChanged;
                // Fills both rows and the highlight at once, so a view model that already has data
                // shows it without waiting for a change.
                view.UpdateLeftSide();
                view.UpdateRightSide();
                view.UpdateCursor();
            }
        }

        /// <summary>
        /// Only Earside changes matter here; other property names fall through the switch.
        /// </summary>
        private void OnAudViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(SisiTestViewModel.AudViewModel.Earside):
                    UpdateCursor();
                    break;
            }
        }

        /// <summary>
        /// Maps each data-curve change to a rebind of that ear's row, and each Frequency change to
        /// a highlight move.
        /// </summary>
        private void OnSisiTestViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(SisiTestViewModel.LeftDataCurve):
                    UpdateLeftSide();
                    break;
                case nameof(SisiTestViewModel.RightDataCurve):
                    UpdateRightSide();
                    break;
                case nameof(SisiTestViewModel.Frequency):
                    UpdateCursor();
                    break;
            }
        }

        /// <summary>
        /// Rebinds every left cell to the current LeftDataCurve, replacing any earlier binding. The
        /// curve needs at least as many entries as there are frequencies.
        /// </summary>
        private void UpdateLeftSide()
        {
            if (SisiTestViewModel.LeftDataCurve is null)
                return;

            for (int x = 0; x < m_frequencies.Count; x++)
            {
                // With DetectionCount 3 and PresentationCount 5 the cell reads "3/5"; if no value
                // can be produced, the cell shows the FallbackValue "-".
                var mb = new MultiBinding { StringFormat = "{0}/{1}" };
                mb.Bindings.Add(new Binding()
                {
                    Source = SisiTestViewModel.LeftDataCurve[x],
                    Path = new PropertyPath(nameof(SisiDataPoint.DetectionCount)),
                });
                mb.Bindings.Add(new Binding()
                {
                    Source = SisiTestViewModel.LeftDataCurve[x],
                    Path = new PropertyPath(nameof(SisiDataPoint.PresentationCount)),
                });
                mb.NotifyOnSourceUpdated = true;
                mb.Converter = new MultibindNullValueConverter();
                mb.FallbackValue = "-";

                BindingOperations.SetBinding(m_leftTextBoxs[x], TextBlock.TextProperty, mb);
            }
        }

        /// <summary>
        /// Mirror of UpdateLeftSide for row 2, driven by RightDataCurve.
        /// </summary>
        private void UpdateRightSide()
        {
            if (SisiTestViewModel.RightDataCurve is null)
                return;

            for (int x = 0; x < m_frequencies.Count; x++)
            {
                var mb = new MultiBinding { StringFormat = "{0}/{1}" };
                mb.Bindings.Add(new Binding()
                {
                    Source = SisiTestViewModel.RightDataCurve[x],
                    Path = new PropertyPath(nameof(SisiDataPoint.DetectionCount)),
                });
                mb.Bindings.Add(new Binding()
                {
                    Source = SisiTestViewModel.RightDataCurve[x],
                    Path = new PropertyPath(nameof(SisiDataPoint.PresentationCount)),
                });
                mb.NotifyOnSourceUpdated = true;
                mb.Converter = new MultibindNullValueConverter();
                mb.FallbackValue = "-";

                BindingOperations.SetBinding(m_rightTextBoxs[x], TextBlock.TextProperty, mb);
            }
        }

        /// <summary>
        /// Clears every cell's background, then paints one cell light blue at the current frequency
        /// and ear.
        /// </summary>
        private void UpdateCursor()
        {
            if (SisiTestViewModel is null)
                return;

            foreach (TextBlock tb in m_leftTextBoxs)
            {
                tb.Background = Brushes.Transparent;
            }

            foreach (TextBlock tb in m_rightTextBoxs)
            {
                tb.Background = Brushes.Transparent;
            }

            // The highlighted column is the position of Frequency in the list; for example, a
            // frequency in fourth place gives index 3.
            int column = m_frequencies.IndexOf(SisiTestViewModel.Frequency);
            // Any Earside other than Left highlights the right-ear row.
            if (SisiTestViewModel.AudViewModel.Earside == Earside.Left)
            {
                m_leftTextBoxs[column].Background = Brushes.LightBlue;
            }
            else
            {
                m_rightTextBoxs[column].Background = Brushes.LightBlue;
            }
        }
    }
}
