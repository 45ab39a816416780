/*
 * Main application window whose second constructor sets an optional icon and the data context
 * before building the markup.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Common.SelviTixStyle.Controls;

namespace SelviTix.Studio.Views
{
    using System.Windows;

    /// <summary>
    /// <seealso cref="FrameworkElement"/>
    /// <seealso cref="System.Windows.Markup.IComponentConnector"/>
    /// </summary>
    internal partial class MainWindow : StyledWindow
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }

        public MainWindow(object context, ImageSource icon = null)
        {
            this.Icon = icon;
            if ( icon != null )
            {
                // When an icon was passed, loading throws if the window's Icon no longer equals
                // it.
                this.Loaded += (s, e) => {
                    if ( !Equals(this.Icon, icon) )
                    {
                        throw new Exception("Jopa!");
                    } };
            }
            // Set before InitializeComponent so the initial bindings see it.
            this.DataContext = context;
            this.InitializeComponent();
        }
    }
}
