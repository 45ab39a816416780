using System.Windows;
using System.Windows.Controls;

namespace Common.Icons;

/// <summary>
/// Interaction logic for Comments.xaml
/// </summary>
public partial class Comments : UserControl
{
	public Comments()
	{
		// Set before InitializeComponent so bindings created by the markup resolve against this
		// control.
		DataContext = this;
		InitializeComponent();
	}
}
