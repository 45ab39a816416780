/*
 * A XAML-defined user control that exposes a TympSettings dependency property for bindings to set.
 * The constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using Common.Config.TestSettings.Impedance;

namespace Common.ElvaNia.Module.Views.Impedance.Reflex
{
    /// <summary>
    /// Interaction logic for ReflexLineView.xaml
    /// </summary>
    public partial class ReflexLineView : UserControl
    {
        /// <summary>
        /// Default metadata: a null default and no change callback.
        /// </summary>
        public static readonly DependencyProperty TympSettingsProperty = DependencyProperty.Register("TympSettings", typeof(TympSettings), typeof(ReflexLineView), new PropertyMetadata());

        public TympSettings TympSettings
        {
            get
            {
                return (TympSettings)GetValue(TympSettingsProperty);
            }
            set
            {
                SetValue(TympSettingsProperty, value);
            }
        }

        public ReflexLineView()
        {
            InitializeComponent();
        }
    }
}
