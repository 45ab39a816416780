/*
 * Signals panel that blocks its context menu when NoSetupMenu is set or the view model offers no
 * setup command.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	public partial class SignalsView : UserControl
	{
		/// <summary>
		/// Registered without metadata, so NoSetupMenu defaults to false.
		/// </summary>
		private static readonly DependencyProperty NoSetupMenuProperty = DependencyProperty.Register(
			nameof(NoSetupMenu),
			typeof(bool),
			typeof(SignalsView));
		
		public bool NoSetupMenu
		{
			get => (bool)GetValue(NoSetupMenuProperty);
			set => SetValue(NoSetupMenuProperty, value);
		}

		public SignalsView()
		{
			InitializeComponent();
			ContextMenuOpening += (s, e) =>
			{
				// turn off this context menu if setup menu not allowed
				if (!NoSetupMenu && (!(DataContext is ViewModels.SignalsViewModel viewModel) || null != viewModel.SignalsSetupCommand))
					return;
				// Reached when NoSetupMenu is true or the context is a SignalsViewModel whose
				// SignalsSetupCommand is null; any other data context keeps the menu.
				e.Handled = true;
			};
		}
	}
}
