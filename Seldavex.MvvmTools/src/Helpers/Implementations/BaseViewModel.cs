/*
 * Base view model that creates its view on demand: View calls GenerateView once and caches the
 * result in m_view until a subclass clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Seldavex.MvvmTools.Helpers.Interfaces;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class BaseViewModel : PropertyChangeHelper, IViewModel
    {
        protected FrameworkElement m_view;
        public virtual FrameworkElement View => m_view ?? (m_view = GenerateView());
        public Type ViewType { get; set; }

        protected virtual FrameworkElement GenerateView()
        {
            if (ViewType != null)
            {
                // ViewType needs a public constructor accepting this view model; without a
                // ViewType a placeholder text block is shown.
                return (FrameworkElement)Activator.CreateInstance(ViewType, this);
            }

            return new TextBlock { Text = "View Not Implemented", FontSize = 24, Padding = new Thickness(10) };
        }

        public BaseViewModel()
        {
        }
    }
}
