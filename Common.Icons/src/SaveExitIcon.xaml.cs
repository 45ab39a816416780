using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Common.Icons;

/// <summary>
/// Interaction logic for SaveExitIcon.xaml
/// </summary>
public partial class SaveExitIcon : UserControl
{
	/// <summary>
	/// Has no properties of its own; the markup alone determines its appearance.
	/// </summary>
	public SaveExitIcon()
	{
		InitializeComponent();
	}
}
