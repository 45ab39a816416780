using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Common.Icons;

/// <summary>
/// Represents an icon for a speaker with adjustable volume level indicators.
/// </summary>
/// <remarks>The 'DynamicSpeakerIcon' class extends the 'UserControl' class and provides dependency properties to control
/// the visibility of the sound, mute and volume level indicators, as well as a volume level property that, when changed,
/// automatically updates the visibility of the volume level indicators.
/// </remarks>
public partial class DynamicSpeakerIcon : UserControl
{
	/// <summary>
	/// Like the other indicator properties, defaults to Hidden, so every indicator stays off until
	/// set.
	/// </summary>
	public static readonly DependencyProperty WithSoundProperty = DependencyProperty.Register(nameof(WithSound), typeof(Visibility), typeof(DynamicSpeakerIcon), new PropertyMetadata(Visibility.Hidden));

	public static readonly DependencyProperty VolumeMuteProperty = DependencyProperty.Register(nameof(VolumeMute), typeof(Visibility), typeof(DynamicSpeakerIcon), new PropertyMetadata(Visibility.Hidden));

	public static readonly DependencyProperty VolumeLevel1Property = DependencyProperty.Register(nameof(VolumeLevel1), typeof(Visibility), typeof(DynamicSpeakerIcon), new PropertyMetadata(Visibility.Hidden));

	public static readonly DependencyProperty VolumeLevel2Property = DependencyProperty.Register(nameof(VolumeLevel2), typeof(Visibility), typeof(DynamicSpeakerIcon), new PropertyMetadata(Visibility.Hidden));

	public static readonly DependencyProperty VolumeLevel3Property = DependencyProperty.Register(nameof(VolumeLevel3), typeof(Visibility), typeof(DynamicSpeakerIcon), new PropertyMetadata(Visibility.Hidden));

	/// <summary>
	/// Defaults to -1, which matches no switch case, so the bars keep their own Hidden defaults
	/// until a level from 0 to 3 is assigned.
	/// </summary>
	public static readonly DependencyProperty VolumeLevelProperty =
		DependencyProperty.Register(nameof(VolumeLevel), typeof(int), typeof(DynamicSpeakerIcon), new PropertyMetadata(-1, OnVolumeLevelPropertyChanged));

	/// <summary>
	/// Sound indicator visibility.
	/// </summary>
	public Visibility WithSound
	{
		get => (Visibility)GetValue(WithSoundProperty);
		set => SetValue(WithSoundProperty, value);
	}

	/// <summary>
	/// Volume level that drives the volume level indicators.
	/// </summary>
	public int VolumeLevel
	{
		get => (int)GetValue(VolumeLevelProperty);
		set => SetValue(VolumeLevelProperty, value);
	}

	/// <summary>
	/// First volume level indicator visibility.
	/// </summary>
	public Visibility VolumeLevel1
	{
		get => (Visibility)GetValue(VolumeLevel1Property);
		set => SetValue(VolumeLevel1Property, value);
	}

	/// <summary>
	/// Second volume level indicator visibility.
	/// </summary>
	public Visibility VolumeLevel2
	{
		get => (Visibility)GetValue(VolumeLevel2Property);
		set => SetValue(VolumeLevel2Property, value);
	}

	/// <summary>
	/// Third volume level indicator visibility.
	/// </summary>
	public Visibility VolumeLevel3
	{
		get => (Visibility)GetValue(VolumeLevel3Property);
		set => SetValue(VolumeLevel3Property, value);
	}

	/// <summary>
	/// Mute indicator visibility.
	/// </summary>
	public Visibility VolumeMute
	{
		get => (Visibility)GetValue(VolumeMuteProperty);
		set => SetValue(VolumeMuteProperty, value);
	}

	/// <summary>
	/// Initializes a new instance of the DynamicSpeakerIcon class.
	/// </summary>
	public DynamicSpeakerIcon()
	{
		InitializeComponent();
	}


	/// <summary>
	/// Runs only when the value actually changes, so setting the same level twice does nothing.
	/// Each case writes all three bars, so the result never depends on the previous level. Values
	/// outside 0 to 3 leave the bars as they were. VolumeMute and WithSound are never touched here
	/// and must be set separately.
	/// </summary>
	private static void OnVolumeLevelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
	{
		// Guards against the callback firing for another object type.
		if (d is not DynamicSpeakerIcon control)
		{
			return;
		}

		//0 - no sound
		//1 - low volume
		//2 - medium volume
		//3 - high volume
		switch ((int)control.GetValue(VolumeLevelProperty))
		{
			// Level 0 hides every bar but does not show the mute indicator.
			case 0:
				control.VolumeLevel1 = Visibility.Hidden;
				control.VolumeLevel2 = Visibility.Hidden;
				control.VolumeLevel3 = Visibility.Hidden;
				break;
			case 1:
				control.VolumeLevel1 = Visibility.Visible;
				control.VolumeLevel2 = Visibility.Hidden;
				control.VolumeLevel3 = Visibility.Hidden;
				break;
			// Bars fill cumulatively: level 2 shows bars 1 and 2 and hides bar 3.
			case 2:
				control.VolumeLevel1 = Visibility.Visible;
				control.VolumeLevel2 = Visibility.Visible;
				control.VolumeLevel3 = Visibility.Hidden;
				break;
			case 3:
				control.VolumeLevel1 = Visibility.Visible;
				control.VolumeLevel2 = Visibility.Visible;
				control.VolumeLevel3 = Visibility.Visible;
				break;
		}
	}
}
