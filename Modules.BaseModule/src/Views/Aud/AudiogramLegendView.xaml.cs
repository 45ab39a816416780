/*
 * Code-behind for the audiogram legend control: the constructor loads its XAML, and an Opened
 * handler puts keyboard focus in the comment text box.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Modules.BaseModule.ViewModels;
using System.Windows.Threading;

namespace Modules.BaseModule.Views.Aud
{
    /// <summary>
    /// Interaction logic for AudiogramLegendView.xaml
    /// </summary>
    public partial class AudiogramLegendView : UserControl, IComponentConnector
    {
        public AudiogramLegendView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focusing the box as the editor opens lets the user type at once without clicking into it
        /// first.
        /// </summary>
        private void EditComment_OnOpened(object sender, EventArgs e)
        {
            CommentTextBox.Focus();
        }
    }
}
