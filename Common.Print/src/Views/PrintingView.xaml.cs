/*
 * Hosts a printing control that reacts when a StyledWindow arrives through the property whose
 * string form is "IWindowService". If that window's dialog view model lists this control's
 * DataContext, the control subscribes to the window's Closed event. Either way, it merges the
 * print icon dictionary into the application resources unless one with the same Uri is already
 * there. When the window closes, the first dictionary with that Uri is removed again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.SelviTixStyle.Controls;
using Common.Print.ViewModels;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Print.Views
{
    /// <summary>
    /// Interaction logic for PrintingView.xaml
    /// </summary>
    public partial class PrintingView : UserControl
    {
        public PrintingView()
            : base()
        {
            InitializeComponent();
        }

        public PrintingView(PrintingViewModel viewModel)
            : base()
        {
            DataContext = viewModel;
            InitializeComponent();
        }
        /// <summary>
        /// Manages event connections and resource loading in respose to property changes.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The property is matched by its string form, not by a DependencyProperty field
            // reference.
            if (e.Property.ToString() == "IWindowService")
            {
                StyledWindow window = e.NewValue as StyledWindow;
                if (window != null)
                {
                    if (window != null)
                    {
                        if (window.DataContext is DialogViewModel dialogVM)
                        {
                            // The match is by reference against this control's own DataContext.
                            if (dialogVM.ViewModels.FirstOrDefault(x => x == DataContext) != null)
                            {
                                // Removing the handler before adding it keeps a single
                                // subscription if the same window is delivered more than once.
                                window.Closed -= OnWindowClosed;
                                window.Closed += OnWindowClosed;
                            }
                        }
                        // Uri equality is what decides whether the icons are already merged, so
                        // repeated notifications add the dictionary only once.
                        if (!Application.Current.Resources.MergedDictionaries.Any(
                            x => x.Source == new Uri("pack://application:,,,/Print;component/Resources/Icons/PrintIcons.xaml")
                            ))
                        {
                            Application.Current.Resources.MergedDictionaries.Add(
                            new ResourceDictionary { Source = new Uri("pack://application:,,,/Print;component/Resources/Icons/PrintIcons.xaml") });
                        }
                    }
                }
            }
            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Clean up subscriptions and resources.
        /// </summary>
        private void OnWindowClosed(object sender, System.EventArgs e)
        {
            // Only the first dictionary with the icon Uri is removed; when none is found, nothing
            // happens.
            var icons = Application.Current.Resources.MergedDictionaries.FirstOrDefault(
                    x => x.Source == new Uri("pack://application:,,,/Print;component/Resources/Icons/PrintIcons.xaml")
                    );
            if (icons != null)
                Application.Current.Resources.MergedDictionaries.Remove(icons);
        }
    }
}
