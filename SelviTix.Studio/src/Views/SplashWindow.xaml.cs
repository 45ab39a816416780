using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace SelviTix.Studio.Views {

	using System;
	using System.Linq;
	using System.Reflection;
	using System.Windows;
	using Common.Interfaces.Configuration;
	using Common.Icons;

	/// <summary>
	/// Interaction logic for SplashWindow.xaml
	/// </summary>
	public partial class SplashWindow : Window, INotifyPropertyChanged {
		#region fields -------------------------------------------------------------------------------------------------
		private readonly string m_version;
		private readonly UIElement m_logoIcon;
		private string m_message;

		#endregion

		#region constructor -------------------------------------------------------------------------------------------
		public SplashWindow(IConfiguration configuration, System.Windows.Media.ImageSource icon = null) {
			this.m_version = configuration.VersionText;
			this.m_logoIcon = configuration.LogoIcon;
			this.Icon = icon;
#if DEBUG 
                this.m_version += " DEBUG";
#endif
			this.InitializeComponent();
            this.Title = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute)).OfType<AssemblyProductAttribute>().FirstOrDefault().Product; 
		}
		#endregion

		internal void OnLoaded(object sender, RoutedEventArgs e) {
			this.Activate();
			this.Topmost = true;
			this.Topmost = false;
		}

		#region public interface --------------------------------------------------------------------------------------
		public string Version {
			get { return this.m_version; }
		}

		public UIElement LogoIcon {
			get { return this.m_logoIcon ?? new SelviTixStudioLogo(); }
		}

		public System.Windows.Media.Brush LogoBrush => (System.Windows.Media.Brush)this.m_logoIcon?.GetType().GetProperty("Background")?.GetValue(this.m_logoIcon)
		                                               ?? System.Windows.Media.Brushes.White;
		

		public string Message {
			get { return this.m_message; }
			set {
				if (value == this.m_message) {
					return;
				}

				this.m_message = value;
				this.OnPropertyChanged();
			}
		}
		#endregion


		#region Implementation of INotifyPropertyChanged

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;

		[SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}

}
