/*
 * Draws the selected curve of a speech norm settings object onto a graph canvas as lines,
 * positioned text and numeric labels. Assigning Settings subscribes to the new settings and
 * rebuilds, and after that only SelectedCurve changes trigger a rebuild. Each rebuild first
 * removes what the previous one added, which is tracked in three lists.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Common.Config.TestSettings.Aud.Speech;
using Seldavex.WpfGraph;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.ElvaNia.Module.Views.Aud.Speech.Curves;

public class SpeechNormCurve : GraphCanvas
{
	/// <summary>
	/// The callback runs on every assignment, and setting null clears the drawing.
	/// </summary>
	public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register( nameof( Settings ), typeof( SpeechNormCurveSettings ), typeof( SpeechNormCurve ), new PropertyMetadata( null, OnSpeechNormSettingsChangedCallback ) );

	public SpeechNormCurveSettings Settings
	{
		get => ( SpeechNormCurveSettings )GetValue( SettingsProperty );
		set => SetValue( SettingsProperty, value );
	}

	private static void OnSpeechNormSettingsChangedCallback( DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args )
	{
		if ( dependencyObject is not SpeechNormCurve element ) return;

		// Detaching from the old settings stops them from rebuilding this canvas after they have
		// been replaced.
		if ( args.OldValue is SpeechNormCurveSettings settings )
			PropertyChangeHelper.RemoveWeakPropertyChangeHandler( settings, element.OnSettingsPropertyChanged );

		if ( args.NewValue is SpeechNormCurveSettings newSettings )
			PropertyChangeHelper.AddWeakPropertyChangeHandler( newSettings, element.OnSettingsPropertyChanged );

		element.BuildLines();
	}

	private void OnSettingsPropertyChanged( object sender, PropertyChangedEventArgs e )
	{
		switch ( e.PropertyName )
		{
			case nameof( Settings.SelectedCurve ):
				BuildLines();
				break;
		}
	}

	/// <summary>
	/// These lists hold exactly what the last rebuild added, so the next rebuild can remove it.
	/// </summary>
	private readonly List<GraphCurve> m_curves = new();
	private readonly List<GraphContent> m_text = new();
	private readonly List<GraphContent> m_labels = new();

	private Brush? m_brush = null;

	private void UpdateIsShowingNumbers()
	{
	}

	private void UpdateIsShown()
	{
	}

	/// <summary>
	/// A curve with its own color gets a new frozen brush on each call; otherwise a
	/// half-transparent gray brush is created once and cached.
	/// </summary>
	private Brush GetBrush() => Settings.SelectedCurve.Color.HasValue ? Seldavex.WpfGraph.Graph.Freeze( new SolidColorBrush( Settings.SelectedCurve.Color.Value ) ) : m_brush ??= Seldavex.WpfGraph.Graph.Freeze( new SolidColorBrush( Color.FromArgb( 0x80, 0x80, 0x80, 0x80 ) ) );

	private void BuildLines()
	{
		// Without an attached graph nothing is removed or added, and the lists keep their earlier
		// contents.
		if ( Graph == null ) return;

		foreach ( GraphCurve curve in m_curves )
			Remove( curve );
		foreach ( GraphContent content in m_text )
			Remove( content );
		foreach ( GraphContent content in m_labels )
			Remove( content );


		m_curves.Clear();
		m_text.Clear();
		m_labels.Clear();

		// Null settings, no selected curve or empty settings leave the canvas cleared.
		if ( Settings?.SelectedCurve != null && !Settings.IsEmpty )
		{
			// Build graph curves
			if ( Settings.SelectedCurve.FillColor.HasValue && Settings.SelectedCurve.Curves?.Count == 2 )
			{
				// With a fill and exactly two curves, both are joined into one closed outline so
				// the fill covers the area between them.
				var curve = new GraphCurve
				{
					Stroke = GetBrush(),
					StrokeThickness = 2,
					ZIndex = -900,
					Fill = Seldavex.WpfGraph.Graph.Freeze( new SolidColorBrush( Settings.SelectedCurve.FillColor.Value ) ),
				};

				// Sorting ascending then descending by Y, for example 0, 50, 100 and then 100, 50,
				// 0, runs up one edge and back down the other.
				var risingPoints = Settings.SelectedCurve.Curves[ 0 ].OrderBy( p => p.Y );
				var fallingPoints = Settings.SelectedCurve.Curves[ 1 ].OrderByDescending( p => p.Y );

				foreach ( Point point in risingPoints )
					curve.GraphPoints.Add( new GraphPoint( point ) );
				foreach ( Point point in fallingPoints )
					curve.GraphPoints.Add( new GraphPoint( point ) );

				m_curves.Add( curve );
			}
			else
			{
				// All curves here share one fill brush, and without a fill color they are drawn
				// unfilled.
				Brush? brush = Settings.SelectedCurve.FillColor.HasValue ? Seldavex.WpfGraph.Graph.Freeze( new SolidColorBrush( Settings.SelectedCurve.FillColor.Value ) ) : null;
				foreach ( List<Point> points in Settings.SelectedCurve.Curves )
				{
					var curve = new GraphCurve
					{
						Stroke = GetBrush(),
						StrokeThickness = 2,
						ZIndex = -900,
						Fill = brush,
					};

					foreach ( Point point in points )
						curve.GraphPoints.Add( new GraphPoint( point ) );

					m_curves.Add( curve );
				}
			}

			// Build text
			if ( Settings.SelectedCurve.Text != null )
			{
				foreach ( KeyValuePair<Point, string> textHolder in Settings.SelectedCurve.Text )
				{
					var content = new GraphContent
					{
						Content = new TextBlock() { Text = textHolder.Value, Foreground = GetBrush(), FontSize = Settings.SelectedCurve.TextSize ?? 12 },
						OrigoPosition = OPosition.Middle,
						X = textHolder.Key.X,
						Y = textHolder.Key.Y,
					};
					m_text.Add( content );
				}
			}

			// Build labels
			if ( Settings.SelectedCurve.ZeroLevel.HasValue )
			{
				int counter = 0;
				// Labels step 10 units from the zero level to just below 120 and read 0, 10, 20
				// and so on; a zero level of 20 gives labels 0 to 90 at X 20 to 110, all at Y 50.
				for ( double d = Settings.SelectedCurve.ZeroLevel.Value; d < 120; d += 10 )
				{
					GraphContent label = new()
					{
						Content = new TextBlock() { Text = counter.ToString() },
						OrigoPosition = OPosition.Middle,
						X = d,
						Y = 50,
					};
					m_labels.Add( label );
					counter += 10;
				}
			}
		}

		// Elements are added only after all are built: curves first, then text, then labels.
		foreach ( GraphCurve specCurve in m_curves )
			Add( specCurve );

		foreach ( GraphContent content in m_text )
			Add( content );

		foreach ( GraphContent content in m_labels )
			Add( content );
	}
}
