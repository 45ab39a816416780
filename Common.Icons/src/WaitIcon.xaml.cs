using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Common.Icons
{
	/// <summary>
	/// Interaction logic for WaitIcon.xaml
	/// </summary>
	public partial class WaitIcon : UserControl
	{
		public WaitIcon()
		{
			// Required to initialize variables

			InitializeComponent();

		}
    }
}
