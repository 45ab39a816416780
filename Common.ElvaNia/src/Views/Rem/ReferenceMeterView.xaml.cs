namespace Common.ElvaNia.Module.Views.Rem
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ReferenceMeterView.xaml.
    /// </summary>
    public partial class ReferenceMeterView : UserControl
    {
        public ReferenceMeterView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the width of the progress bar
        /// </summary>
        public double ProgressWidth
        {
            get => (double)this.GetValue(ProgressWidthProperty);
            set => this.SetValue(ProgressWidthProperty, value);
        }

        /// <summary>
        /// The dependency property for the widht of the progress bar
        /// </summary>
        public static readonly DependencyProperty ProgressWidthProperty =
            DependencyProperty.Register(nameof(ProgressWidth), typeof(double), typeof(ReferenceMeterView), new PropertyMetadata(12.0));
    }
}
