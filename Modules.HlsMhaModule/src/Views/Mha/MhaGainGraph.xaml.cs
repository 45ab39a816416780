/*
 * Code-behind for the MHA gain graph, exposing which ear's curve is shown. Setting StaticEarside
 * raises notifications for itself and for both derived flags, so bindings to IsLeftShown and
 * IsRightShown update together. Both makes both flags true; None makes both false.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Common.Interfaces.Enums;
using Modules.HlsMhaModule.ViewModels.Mha;

namespace Modules.HlsMhaModule.Views.Mha
{
	public partial class MhaGainGraph : INotifyPropertyChanged
	{
		#region Member variables
		private Earside m_earside = Earside.None;
		#endregion

		#region ctor
		public MhaGainGraph()
		{
			InitializeComponent();
		}
		#endregion

		#region Properties
		public Earside StaticEarside
		{
			get => m_earside;
			set
			{
				// An unchanged value raises no notifications.
				if (m_earside == value)
					return;
				m_earside = value;
				OnPropertyChanged("StaticEarside");
				OnPropertyChanged("IsLeftShown");
				OnPropertyChanged("IsRightShown");
			}
		}

		/// <summary>
		/// True for Left or Both, e.g. Right gives false here and true for IsRightShown.
		/// </summary>
		public bool IsLeftShown => StaticEarside == Earside.Left || StaticEarside == Earside.Both;
		public bool IsRightShown => StaticEarside == Earside.Right || StaticEarside == Earside.Both;

		#endregion

		#region Implementation of INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
