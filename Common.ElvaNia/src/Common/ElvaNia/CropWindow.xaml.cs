/*
 * Keeps a crop region in two synchronized forms: four edge percentages (CropLeft, CropTop,
 * CropRight, CropBottom, from 0 to 100) and CropRect, a nullable rectangle in fractions of the
 * area from 0 to 1. Any edge change recomputes CropThickness in pixels from ActualWidth and
 * ActualHeight and then rewrites CropRect. A CropRect change rewrites the four edges instead. The
 * m_internalSetRect flag stops each callback from triggering the other in a loop.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Common.ElvaNia
{
	/// <summary>
	/// Interaction logic for CropWindow.xaml
	/// </summary>
	public partial class CropWindow : UserControl
	{
		public static readonly DependencyProperty CropThicknessProperty = DependencyProperty.Register(
			"CropThickness", typeof(Thickness), typeof(CropWindow), new PropertyMetadata(new Thickness()));

		/// <summary>
		/// When true, edge changes never leave CropRect null: a full or empty area becomes the
		/// (0,0,1,1) rectangle instead.
		/// </summary>
		public static readonly DependencyProperty NotNullProperty = DependencyProperty.Register(
			"NotNull", typeof(bool), typeof(CropWindow));

		public static readonly DependencyProperty CropLeftProperty = DependencyProperty.Register(
			"CropLeft", typeof(double), typeof(CropWindow),
			new FrameworkPropertyMetadata(0.0, OnPropertyChangedCallback));

		public static readonly DependencyProperty CropTopProperty = DependencyProperty.Register(
			"CropTop", typeof(double), typeof(CropWindow), new PropertyMetadata(0.0, OnPropertyChangedCallback));

		public static readonly DependencyProperty CropRightProperty = DependencyProperty.Register(
			"CropRight", typeof(double), typeof(CropWindow), new PropertyMetadata(0.0, OnPropertyChangedCallback));

		public static readonly DependencyProperty CropBottomProperty = DependencyProperty.Register(
			"CropBottom", typeof(double), typeof(CropWindow), new PropertyMetadata(0.0, OnPropertyChangedCallback));


		// Flag to prevent cyclic changes between CropLeft-Bottom and CropRect.
		private bool m_internalSetRect;

		public CropWindow()
		{
			// Right and Bottom start at 100 so the edges cover the whole area. Each set runs the
			// edge callback, and with NotNull false the resulting full-area rectangle leaves
			// CropRect null.
			CropRight = 100.0;
			CropBottom = 100.0;
			InitializeComponent();
		}

		public Thickness CropThickness
		{
			get { return (Thickness) GetValue(CropThicknessProperty); }
			set { SetValue(CropThicknessProperty, value); }
		}

		public bool NotNull
		{
			get { return (bool) GetValue(NotNullProperty); }
			set { SetValue(NotNullProperty, value); }
		}

		/// <summary>
		/// The whole area in fractions, which is treated as "no crop".
		/// </summary>
		private static readonly Rect m_defaultRect = new Rect(0, 0, 1, 1);

		private static void OnPropertyChangedCallback(
			DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var window = dependencyObject as CropWindow;
			if (window == null)
				return;

			// Update Thickness.
			window.CropThickness = new Thickness(window.CropLeft / 100 * window.ActualWidth,
				window.CropTop / 100 * window.ActualHeight,
				(100 - window.CropRight) / 100 * window.ActualWidth,
				(100 - window.CropBottom) / 100 * window.ActualHeight);

			// Update CropRect, if need.
			if (window.m_internalSetRect)
				return;
			// Raised before CropRect is written, so the CropRect callback returns at once and does
			// not write the edges back.
			window.m_internalSetRect = true;

			// If cleared or inverted, drop to default (no CropRect).
			if (window.CropRight - window.CropLeft > 0 && window.CropBottom - window.CropTop > 0)
			{
				// For example, edges 10, 20, 60, 50 give the rectangle (0.1, 0.2, 0.5, 0.3).
				var newRect = new Rect(
					window.CropLeft / 100, window.CropTop / 100,
					(window.CropRight - window.CropLeft) / 100,
					(window.CropBottom - window.CropTop) / 100);

				if (newRect.Equals(m_defaultRect) && !window.NotNull)
					window.CropRect = null;
				else
					window.CropRect = newRect;
			}
			else
				window.CropRect = window.NotNull ? (Rect?) m_defaultRect : null;

			window.m_internalSetRect = false;
		}

		public double CropLeft
		{
			get { return (double) GetValue(CropLeftProperty); }
			set { SetValue(CropLeftProperty, value); }
		}

		public double CropTop
		{
			get { return (double) GetValue(CropTopProperty); }
			set { SetValue(CropTopProperty, value); }
		}

		public double CropRight
		{
			get { return (double) GetValue(CropRightProperty); }
			set { SetValue(CropRightProperty, value); }
		}

		public double CropBottom
		{
			get { return (double) GetValue(CropBottomProperty); }
			set { SetValue(CropBottomProperty, value); }
		}


		/// <summary>
		/// The Rect() default is replaced with null by the constructor's edge assignments.
		/// </summary>
		public static readonly DependencyProperty CropRectProperty = DependencyProperty.Register(
			"CropRect", typeof(Rect?), typeof(CropWindow),
			new PropertyMetadata(new Rect(), OnCropRectPropertyChangedCallback));

		public Rect? CropRect
		{
			get { return (Rect?) GetValue(CropRectProperty); }
			set { SetValue(CropRectProperty, value); }
		}

		private static void OnCropRectPropertyChangedCallback(
			DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var window = dependencyObject as CropWindow;
			if (window == null)
				return;

			// Update CropLeft-Top-Right-Bottom, if need.
			if (window.m_internalSetRect)
				return;
			// While the flag is set, each edge assignment below still updates CropThickness but
			// skips rebuilding CropRect.
			window.m_internalSetRect = true;

			// Left and Top are set first because Right and Bottom are computed from them. A null
			// CropRect sets the edges to the full area, 0 to 100.
			window.CropLeft = window.CropRect?.Left * 100 ?? 0;
			window.CropTop = window.CropRect?.Top * 100 ?? 0;
			// The ?? operator binds looser than +, so a null CropRect makes the whole sum null,
			// and the result falls back to 100.
			window.CropRight = window.CropLeft + window.CropRect?.Width * 100 ?? 100;
			window.CropBottom = window.CropTop + window.CropRect?.Height * 100 ?? 100;

			window.m_internalSetRect = false;
		}
	}
}
