/*
 * Represents a described, optionally iconed command whose IsEnabled and IsVisible flags mirror
 * boolean properties on other objects. Each optional Binding names a source object and a property
 * path. The constructor reads that property once by reflection and subscribes to the source's
 * PropertyChanged. Later, a change to that property name is read again in the same way. Without a
 * binding, the flag stays at its default of true.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Common.Interfaces.ModuleInterface;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Common
{
    public class BaseAction : PropertyChangeHelper, IAction
    {
        #region c'tor
        public BaseAction(string description, ICommand command, UIElement icon = null, Binding isEnabledBinding = null, Binding isVisibleBinding = null)
        {
            Description = description;
            Icon = icon;
            Command = command;
            IsVisibleBinding = isVisibleBinding;
            IsEnabledBinding = isEnabledBinding;

            // The binding source must implement INotifyPropertyChanged or the cast throws. The
            // path is looked up as a single property name on the source type, so a nested path
            // finds no property and leaves the flag unchanged. A found property must hold a bool.
            if (IsEnabledBinding != null)
            {
                ((INotifyPropertyChanged)IsEnabledBinding.Source).PropertyChanged += OnEnabledPropertyChanged;
                PropertyInfo property = IsEnabledBinding.Source.GetType().GetProperty(IsEnabledBinding.Path.Path);
                if (property != null)
                {
                    IsEnabled = (bool)property.GetValue(IsEnabledBinding.Source);
                }
            }

            if (IsVisibleBinding != null)
            {
                ((INotifyPropertyChanged)IsVisibleBinding.Source).PropertyChanged += OnVisibilityPropertyChanged;
                PropertyInfo property = IsVisibleBinding.Source.GetType().GetProperty(IsVisibleBinding.Path.Path);
                if (property != null)
                {
                    IsVisible = (bool)property.GetValue(IsVisibleBinding.Source);
                }
            }
        }

        private void OnEnabledPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the bound property's name triggers an update. The value is read again from the
            // source rather than taken from the event.
            if (args.PropertyName == IsEnabledBinding.Path.Path)
            {
                PropertyInfo property = IsEnabledBinding.Source.GetType().GetProperty(IsEnabledBinding.Path.Path);
                if (property != null)
                {
                    IsEnabled = (bool)property.GetValue(IsEnabledBinding.Source);
                }
            }
        }

        private void OnVisibilityPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == IsVisibleBinding.Path.Path)
            {
                PropertyInfo property = IsVisibleBinding.Source.GetType().GetProperty(IsVisibleBinding.Path.Path);
                if (property != null)
                {
                    IsVisible = (bool)property.GetValue(IsVisibleBinding.Source);
                }
            }
        }

        #endregion

        #region Properties

        public string Description { get; }
        public UIElement Icon { get; }
        public Binding IsEnabledBinding { get; }
        private Binding IsVisibleBinding { get; }
        public ICommand Command { get; }

        /// <summary>
        /// Both flags start true, which is what an action without the matching binding keeps.
        /// </summary>
        private bool m_isEnabled = true;

        public bool IsEnabled
        {
            get => m_isEnabled;
            set => SetProperty(value, ref m_isEnabled);
        }

        private bool m_isVisible = true;

        public bool IsVisible
        {
            get => m_isVisible;
            set => SetProperty(value, ref m_isVisible);
        }

        #endregion
    }
}
