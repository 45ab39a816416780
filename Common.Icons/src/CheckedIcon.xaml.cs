/*
 * A user control that exposes one bindable IsChecked flag through a dependency property; the
 * constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Icons;

/// <summary>
/// Interaction logic for CheckedIcon.xaml
/// </summary>
public partial class CheckedIcon : UserControl
{
	#region properties

	/// <summary>
	/// The default of true means a new icon reports checked until a setter, style or binding
	/// changes it.
	/// </summary>
	public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(CheckedIcon), new PropertyMetadata(true));

	public bool IsChecked
	{
		get { return (bool)GetValue(IsCheckedProperty); }
		set { SetValue(IsCheckedProperty, value); }
	}

	#endregion properties

	public CheckedIcon()
	{
		InitializeComponent();
	}
}
