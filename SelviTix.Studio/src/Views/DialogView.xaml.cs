/*
 * Code-behind for a dialog user control: its height is capped at the virtual screen height, and
 * key presses go to a DialogViewModel data context, which marks them handled when it consumes
 * them.
 */
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.Views {
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	/// <summary>
	/// Interaction logic for DialogView.xaml
	/// </summary>
	public partial class DialogView : UserControl, INotifyPropertyChanged {
		public DialogView() {
			this.InitializeComponent();
			this.MaxHeight = SystemParameters.VirtualScreenHeight;
		}

		private void KeyDownHandler(object sender, KeyEventArgs e) {
			if (this.DataContext is DialogViewModel model && model.HandleKeyDown(e.Key, e.IsRepeat)) {
				e.Handled = true;
			}
		}


		#region Implementation of INotifyPropertyChanged

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Has no caller-name attribute, so callers must pass the property name; null announces
		/// that all properties changed.
		/// </summary>
		protected void OnPropertyChanged(string propertyName = null) {
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
