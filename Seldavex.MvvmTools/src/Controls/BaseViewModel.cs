/*
 * Builds a view model's view lazily on the first View read and caches it in m_view. The view is an
 * instance of ViewType constructed with the view model as its only argument, or a placeholder text
 * block when ViewType is unset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools.Controls
{
  public class BaseViewModel : PropertyChangeHelper, IViewModel
  {
    protected FrameworkElement m_view;

    public virtual FrameworkElement View => m_view ?? (m_view = GenerateView());

    public Type ViewType { get; set; }

    protected virtual FrameworkElement GenerateView()
    {
      return ViewType != null
        ? (FrameworkElement) Activator.CreateInstance(ViewType, this)
        : new TextBlock { Text = "View Not Implemented", FontSize = 24, Padding = new Thickness(10d) };
    }
  }
}
