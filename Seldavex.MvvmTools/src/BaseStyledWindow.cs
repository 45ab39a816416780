/*
 * Extends WPF Window with icon, help-command, window-style and no-close properties, lookup helpers
 * over Application.Current.Windows, and a RenderMode dependency property. Setting RenderMode
 * writes it to the window's HwndTarget, or, before the window has a presentation source, retries
 * the write on Loaded. The parameterized lookup either rebinds the found window to a matching view
 * model or closes it and builds a new one.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Interfaces;

namespace Seldavex.MvvmTools
{
    public class BaseStyledWindow : Window, IStyledWindow
    {
        public virtual FrameworkElement XamlIcon { get; set; }
        public virtual ICommand HelpCommand { get; set; }
        public virtual WindowStyle WindowStyleEx
        {
            get => WindowStyle;
            set => WindowStyle = value;
        }

        public virtual bool NoClose { get; set; } = false;

        /// <summary>
        /// Returns the first open T, or a new, unshown one.
        /// </summary>
        public static T GetOrCreateWindow<T>() where T : Window, new()
        {
            foreach (var window in Application.Current.Windows)
            {
                if (window is T t)
                    return t;
            }

            return new T();
        }

        /// <summary>
        /// Parameters are both candidate DataContexts and constructor arguments: a parameter whose
        /// type equals the first open T's DataContext type is swapped in and that window returned;
        /// otherwise that window is closed and Activator builds a new T from a constructor matching
        /// the parameters.
        /// </summary>
        public static T GetOrCreateWindow<T>(params object[] parameters) where T : Window, new()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window is T)
                {
                    foreach (var viewModel in parameters)
                    {
                        if (window.DataContext?.GetType() == viewModel.GetType())
                        {
                            // Nulling first makes the assignment a change even for the same
                            // instance, so bindings refresh.
                            window.DataContext = null;
                            window.DataContext = viewModel;
                            window.UpdateLayout();
                            return window as T;
                        }
                    }
                    window.Close();
                    break;
                }
            }
            return Activator.CreateInstance(typeof(T), parameters) as T;
        }

        public static T GetWindow<T>() where T : Window
        {
            foreach (var window in Application.Current.Windows)
            {
                if (window is T)
                {
                    return window as T;
                }
            }

            // Returns null when no window of type T is open.
            return default;
        }

        public static readonly DependencyProperty RenderModeProperty = DependencyProperty.Register(nameof(RenderMode), typeof(RenderMode), typeof(BaseStyledWindow), new PropertyMetadata(new PropertyChangedCallback(OnRenderModeChangedCallback)));
        public RenderMode RenderMode
        {
            get => (RenderMode)GetValue(RenderModeProperty);
            set => SetValue(RenderModeProperty, value);
        }

        private static void OnRenderModeChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is BaseStyledWindow window)
            {
                object value = args.NewValue;
                if (value is RenderMode mode)
                    window.SetRenderMode(mode);
            }
        }

        private void SetRenderMode(RenderMode value)
        {
            if (ir(this, value)) return;

            var mode = value;
            // Handlers added here run in subscription order, so when several values are set before
            // load, the last one set wins.
            this.Loaded += (s, e) => ir(this, mode);
        }

        /// <summary>
        /// Succeeds only once the window has an HwndTarget composition target; returns false
        /// otherwise.
        /// </summary>
        internal static bool ir(Window w, RenderMode m)
        {
            if (PresentationSource.FromVisual(w)?.CompositionTarget is HwndTarget t)
            {
                t.RenderMode = m;
                return true;
            }

            return false;
        }
    }
}
