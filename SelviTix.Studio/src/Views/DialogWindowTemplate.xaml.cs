/*
 * Dialog window hosting a DialogViewModel: it caps its height at the virtual screen, moves
 * keyboard focus inside once loaded, routes key presses to the model and vetoes closing while the
 * model reports it cannot close.
 */
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.Views {
	using System;
	using System.Windows;
	using System.ComponentModel;
	using System.Windows.Input;
	using Common.SelviTixStyle.Controls;

	/// <summary>
	/// Interaction logic for DialogWindowTemplate.xaml
	/// </summary>
	public partial class DialogWindowTemplate : StyledWindow {
		public DialogWindowTemplate() {
			this.InitializeComponent();
			this.MaxHeight = SystemParameters.VirtualScreenHeight;
			this.Loaded += (s, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		public DialogWindowTemplate(object context) {
			// Assigned before InitializeComponent so bindings created by the markup resolve
			// against this context at once.
			this.DataContext = context;
			this.InitializeComponent();
			this.MaxHeight = SystemParameters.VirtualScreenHeight;
			this.Loaded += (s, e) => this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
		}

		public void OnContentRendered(object sender, EventArgs e) {
		}

		private void OnKeyDownHandler(object sender, KeyEventArgs e) {
			if (this.DataContext is DialogViewModel model && model.HandleKeyDown(e.Key, e.IsRepeat))
			{
				e.Handled = true;
			}
		}

	    internal void OnClosing(object sender, CancelEventArgs e)
	    {
	        // A data context of any other type never blocks closing.
	        if ( this.DataContext is DialogViewModel model && !model.CanClose )
	        {
	            e.Cancel = true;
	        }
	    }
	}
}
