/*
 * Snippets window that remembers its placement: the position is saved when closing and restored
 * when loading, and otherwise the window opens near the mouse pointer.
 */
using System.Runtime.CompilerServices;
using Seldavex.MvvmTools.Helpers.Implementations;
using SelviTix.Studio.ViewModels;

namespace SelviTix.Studio.Views {
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using Common.Config.Suite;
	using Common.SelviTixStyle.Controls;
	using Common.SuiteTools;

	/// <summary>
	/// Interaction logic for JournalSnippets.xaml
	/// </summary>
	public partial class JournalSnippets : StyledWindow {
		public JournalSnippets() {
			this.SubscribeEvents();
			this.InitializeComponent();
		}

		public JournalSnippets(object dataContext) {
			this.DataContext = dataContext;
			this.SubscribeEvents();
			this.InitializeComponent();
		}

		private void SubscribeEvents() {
			// Read once and captured by both handlers; when null, nothing is saved and loading
			// always uses the pointer-based placement.
			var windowsPositionSettings = SuiteProps.GetSetting<WindowsPositionSettings>();
			// listen for your event
			Closing += (s, e) => {
				if (windowsPositionSettings != null) {
					// Storing position of window before closing
					windowsPositionSettings.JournalSnippetsWindowPosition.Position =
						Seldavex.MvvmTools.Helpers.Implementations.WindowsPositionHelper
									.StorePosition(this);
				}
			};

			Loaded += (s, e) => {
				if (windowsPositionSettings != null &&
				    (windowsPositionSettings.JournalSnippetsWindowPosition.Position != default(Rect))) {
					Seldavex.MvvmTools.Helpers.Implementations.WindowsPositionHelper
								.RecallPosition(windowsPositionSettings.JournalSnippetsWindowPosition.Position, this, true);
				}
				else {
					// Fallback is a 450 by 540 rectangle 60 right of and 20 above the pointer, so
					// a pointer at screen (1000, 300) gives a window at (1060, 280).
					var p = this.PointToScreen(Mouse.GetPosition(this));
					var rect = new Rect(p.X + 60, p.Y - 20, 450, 540);
					Seldavex.MvvmTools.Helpers.Implementations.WindowsPositionHelper.RecallPosition(rect, this, true);

				}
			};

		}
	}
}
