/*
 * Builds an ear-by-frequency table for the tone decay test and keeps it in step with a
 * ToneDecayTestViewModel. The constructor lays out one grid column per listed frequency: a header
 * in row 0, a left-ear cell in row 1 and a right-ear cell in row 2. Assigning the view model
 * dependency property caches it, subscribes to its change notifications and to those of its
 * AudViewModel, binds every cell to its curve's Level values and highlights the selected cell.
 * Clicking a cell while no test runs selects that ear and frequency on the view model, whose
 * notifications then move the highlight.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Modules.AudModule.ViewModels.ToneDecay;

namespace Modules.AudModule.Views.ToneDecay
{
    public partial class ToneDecayTableControl : UserControl
    {
        // View model
        private ToneDecayTestViewModel m_toneDecayTestViewModel;

        // Data
        private readonly List<int> m_frequencies = new List<int> { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        /// <summary>
        /// Both lists hold their cells in the same order as m_frequencies, so one index finds a
        /// cell's frequency and its item in a data curve.
        /// </summary>
        private readonly List<TextBlock> m_leftTextBoxs = new List<TextBlock>();
        private readonly List<TextBlock> m_rightTextBoxs = new List<TextBlock>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public ToneDecayTableControl()
        {
            InitializeComponent();

            // Frequencies fill grid columns 1 to 11 in list order, e.g. 125 in column 1 and 8000
            // in column 11.
            int column = 1;
            foreach (var frequency in m_frequencies)
            {
                var frequencyBlock = new TextBlock
                {
                    Text = frequency.ToString(),
                    MinWidth = 40,
                    TextAlignment = TextAlignment.Center
                };
                Grid.Children.Add(frequencyBlock);
                Grid.SetColumn(frequencyBlock, column);

                // The brush is looked up once per column; a resource that is not a Brush falls
                // back to black.
                var borderBrush = FindResource("ForegroundBrush") as Brush ?? Brushes.Black;

                var leftBorder = new Border { BorderBrush = borderBrush, BorderThickness = new Thickness(1) };
                // The handler is attached to the border, so the border is the sender and its Child
                // identifies the clicked cell.
                leftBorder.MouseDown += LeftBorderOnMouseDown;
                var leftTextBox = new TextBlock { TextAlignment = TextAlignment.Center };
                leftBorder.Child = leftTextBox;
                Grid.Children.Add(leftBorder);
                Grid.SetColumn(leftBorder, column);
                Grid.SetRow(leftBorder, 1);
                m_leftTextBoxs.Add(leftTextBox);

                var rightBorder = new Border { BorderBrush = borderBrush, BorderThickness = new Thickness(1) };
                rightBorder.MouseDown += RightBorderOnMouseDown;
                var rightTextBox = new TextBlock { TextAlignment = TextAlignment.Center };
                rightBorder.Child = rightTextBox;
                Grid.Children.Add(rightBorder);
                Grid.SetColumn(rightBorder, column);
                Grid.SetRow(rightBorder, 2);
                m_rightTextBoxs.Add(rightTextBox);

                column++;
            }
        }

        /// <summary>
        /// Left border on mouse down.
        /// </summary>
        private void LeftBorderOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (m_toneDecayTestViewModel.IsRunning)
            {
                // Testing is running, do not allow changes.
                return;
            }
            // Select left ear and frequency.
            var index = m_leftTextBoxs.IndexOf((TextBlock)((Border)sender).Child);
            // The ear is set through the earside controller, then the frequency is taken from the
            // clicked cell's position, e.g. the fifth left cell (index 4) selects the left ear at
            // 1000.
            m_toneDecayTestViewModel.AudViewModel.EarsideController.Earside = Common.Interfaces.Enums.Earside.Left;
            m_toneDecayTestViewModel.Frequency = m_frequencies[index];
        }

        /// <summary>
        /// Right border on mouse down.
        /// </summary>
        private void RightBorderOnMouseDown(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (m_toneDecayTestViewModel.IsRunning)
            {
                // Testing is running, do not allow changes.
                return;
            }

            // Select right ear and frequency.
            var index = m_rightTextBoxs.IndexOf((TextBlock)((Border)sender).Child);
            // Same as the left side, but for the right row, e.g. the first right cell selects the
            // right ear at 125.
            m_toneDecayTestViewModel.AudViewModel.EarsideController.Earside = Common.Interfaces.Enums.Earside.Right;
            m_toneDecayTestViewModel.Frequency = m_frequencies[index];
        }

        #region TestViewModel

        /// <summary>
        /// Test view model depedency property.
        /// </summary>
        public static readonly DependencyProperty ToneDecayTestViewModelProperty =
            DependencyProperty.Register(nameof(ToneDecayTestViewModel), typeof(ToneDecayTestViewModel), typeof(ToneDecayTableControl),
                new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Tone decay test view model.
        /// </summary>
        internal ToneDecayTestViewModel ToneDecayTestViewModel
        {
            // The event handlers use the cached m_toneDecayTestViewModel field, which the change
            // callback fills, rather than this getter.
            get => (ToneDecayTestViewModel)GetValue(ToneDecayTestViewModelProperty);
            set => SetValue(ToneDecayTestViewModelProperty, value);
        }

        /// <summary>
        /// Dependency property changed callback.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Changes on any other owner type are ignored.
            if (!(dependencyObject is ToneDecayTableControl control))
            {
                return;
            }

            // A null new value is skipped, so the cached field keeps the previous view model.
            if (dependencyPropertyChangedEventArgs.NewValue is ToneDecayTestViewModel viewModel)
            {
                control.m_toneDecayTestViewModel = viewModel;
                // After subscribing, both rows are bound and the highlight is drawn once, so the
                // table shows state that existed before the subscription.
                viewModel.PropertyChanged += control.ToneDecayTestViewModelOnPropertyChanged;
                viewModel.AudViewModel.PropertyChanged += control.AudViewModelOnPropertyChanged;
                control.UpdateLeftSide();
                control.UpdateRightSide();
                control.UpdateCursor();
            }
        }

        /// <summary>
        /// Audiometry view model property changed callback.
        /// </summary>
        private void AudViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Only Earside changes matter here; they move the highlight to the other row.
            switch (propertyChangedEventArgs.PropertyName)
            {
                case nameof(ToneDecayTestViewModel.AudViewModel.Earside):
                    UpdateCursor();
                    break;
            }
        }

        /// <summary>
        /// Tone decay test view model property changed callback.
        /// </summary>
        private void ToneDecayTestViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            switch (propertyChangedEventArgs.PropertyName)
            {
                // A replaced curve needs new bindings because the old ones point at the previous
                // curve's items; Level changes inside items update through the bindings
                // themselves.
                case nameof(ToneDecayTestViewModel.LeftDataCurve):
                    UpdateLeftSide();
                    break;
                case nameof(ToneDecayTestViewModel.RightDataCurve):
                    UpdateRightSide();
                    break;
                // A new frequency moves the highlight to another column.
                case nameof(ToneDecayTestViewModel.Frequency):
                    UpdateCursor();
                    break;
            }
        }

        /// <summary>
        /// Update the UI according to the left data of the tone decay test.
        /// </summary>
        private void UpdateLeftSide()
        {
            // With no curve, the row keeps whatever bindings it already had.
            if (m_toneDecayTestViewModel.LeftDataCurve == null)
            {
                return;
            }

            // Display threshold.
            for (int i = 0; i < m_frequencies.Count; i++)
            {
                // The curve is read by the same index as m_frequencies, so it must hold at least
                // 11 items; an empty string shows when Level cannot be resolved.
                var binding = new Binding
                {
                    Source = m_toneDecayTestViewModel.LeftDataCurve[i],
                    Path = new PropertyPath("Level"),
                    FallbackValue = "",
                };
                // SetBinding replaces any earlier binding on the cell's text.
                BindingOperations.SetBinding(m_leftTextBoxs[i], TextBlock.TextProperty, binding);
            }
        }

        /// <summary>
        /// Update the UI according to the right data of the tone decay test.
        /// </summary>
        private void UpdateRightSide()
        {
            if (m_toneDecayTestViewModel.RightDataCurve == null)
            {
                return;
            }

            // Display threshold.
            for (int i = 0; i < m_frequencies.Count; i++)
            {
                // Same binding as the left row, taken from the right curve.
                var binding = new Binding
                {
                    Source = m_toneDecayTestViewModel.RightDataCurve[i],
                    Path = new PropertyPath("Level"),
                    FallbackValue = "",
                };
                BindingOperations.SetBinding(m_rightTextBoxs[i], TextBlock.TextProperty, binding);
            }
        }

        /// <summary>
        /// Update cursor on the UI.
        /// </summary>
        private void UpdateCursor()
        {
            // Nothing is drawn until a view model has been assigned.
            if (m_toneDecayTestViewModel == null)
            {
                return;
            }

            // Every cell is cleared first, so at most one cell stays highlighted.
            foreach (var textBox in m_leftTextBoxs)
            {
                textBox.Background = Brushes.Transparent;
            }
            foreach (var textBox in m_rightTextBoxs)
            {
                textBox.Background = Brushes.Transparent;
            }

            // Frequency must be one of the listed values for a valid index, e.g. 2000 gives index
            // 6.
            var index = m_frequencies.IndexOf(m_toneDecayTestViewModel.Frequency);
            // Any earside other than Left highlights the right row.
            if (m_toneDecayTestViewModel.AudViewModel.Earside == Common.Interfaces.Enums.Earside.Left)
            {
                m_leftTextBoxs[index].Background = Brushes.LightBlue;
            }
            else
            {
                m_rightTextBoxs[index].Background = Brushes.LightBlue;
            }
        }

        #endregion
    }
}
