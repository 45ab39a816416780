using System.Windows;
using System.Windows.Controls;

namespace Common.Icons;

/// <summary>
/// Interaction logic for ClosedEye.xaml
/// </summary>
public partial class ClosedEye : UserControl
{
	public ClosedEye()
	{
		// Set before InitializeComponent so bindings created by the markup resolve against this
		// control.
		DataContext = this;
		InitializeComponent();
	}
}
