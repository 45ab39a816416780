/*
 * Presents VNG curves against time as a scrollable, zoomable graph whose X axis is in
 * milliseconds. The constructors build curve view models for a target curve, the right eye and the
 * left eye as requested. The main constructor then filters them by eye side and by curve-type
 * flags. The horizontal view is the sum of an offset and a scroll amount, which the code keeps
 * from going below zero, and the mouse wheel and modifier keys drive zooming and scrolling. Graphs
 * that share a non-empty GroupName keep their offset, scroll and MaxX in step through a static
 * event, and each instance subscribes to that event only through a weak reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Data.Vng;
using Common.ElvaNia.Module.ViewModels.Common;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

// ReSharper disable PossibleMultipleEnumeration

namespace Common.ElvaNia.Module.ViewModels.Vng
{
	public class VngGraphViewModel : BaseGraphViewModel
	{
		/// <summary>
		/// Holds the source collection behind the eye-side and curve-type filter that is set in the
		/// main constructor.
		/// </summary>
		private readonly FilteredObservableCollection<VngCurveViewModel> m_vngCurveViewModels;

		/// <summary>
		/// If addTarget is set, a new target-type view model on the same data is placed before the
		/// given one, so the target curve comes first.
		/// </summary>
		private static IObservableCollection<VngCurveViewModel> ConstructCurveViewModels( 
			VngCurveViewModel vngCurveViewModel, bool addTarget )
		{
			var vngCurveViewModels = new ObservableCollection<VngCurveViewModel>();
			if( addTarget )
			{
				vngCurveViewModels.Add( new VngCurveViewModel( vngCurveViewModel.VngCurveData, vngCurveViewModel.VngCurveType.GetTargetType(), vngCurveViewModel.EyeSide ) );
			}

			vngCurveViewModels.Add( vngCurveViewModel );
			return vngCurveViewModels;
		}

		/// <summary>
		/// Returns null when there is no data. Otherwise the order is target, right, left: Both
		/// with a target gives three items, Right gives only the right curve after any target, and
		/// Left gives only the left curve.
		/// </summary>
		private static IObservableCollection<VngCurveViewModel> ConstructCurveViewModels(
			VngCurveData vngCurveData, EyeSide eyeSide, VngCurveType vngCurveType, bool addTarget )
		{
			if( vngCurveData == null )
			{
				return null;
			}

			var curveViewModels = new ObservableCollection<VngCurveViewModel>();
			if ( addTarget )
			{
				curveViewModels.Add( new VngCurveViewModel( vngCurveData, vngCurveType.GetTargetType(), eyeSide ) );
			}

			if( eyeSide == EyeSide.Right || eyeSide == EyeSide.Both )
			{
				curveViewModels.Add( new VngCurveViewModel( vngCurveData, vngCurveType, EyeSide.Right ) );
			}

			if( eyeSide != EyeSide.Left && eyeSide != EyeSide.Both )
			{
				return curveViewModels;
			}

			curveViewModels.Add(new VngCurveViewModel( vngCurveData, vngCurveType, EyeSide.Left ));
			return curveViewModels;
		}

		/// <summary>
		/// With showTarget, the graph's type mask also includes the target type, so the main
		/// constructor's filter lets the target curve through.
		/// </summary>
		public VngGraphViewModel(VngCurveData curveData, EyeSide eyeSide, VngCurveType vngCurveType, bool showTarget = false)
			: this( eyeSide, vngCurveType | (showTarget ? vngCurveType.GetTargetType() : 0),
				ConstructCurveViewModels( curveData, eyeSide, vngCurveType, showTarget ) )
		{
		}

		public VngGraphViewModel(VngCurveViewModel vngCurveViewModel, bool showTarget = false)
			: this( vngCurveViewModel.EyeSide, 
				vngCurveViewModel.VngCurveType | (showTarget ? vngCurveViewModel.VngCurveType.GetTargetType() : 0 ), 
				ConstructCurveViewModels( vngCurveViewModel, showTarget ) )
		{
		}

		public string GroupName { get; set; }

		protected EyeSide m_eyeSide;

		protected VngCurveType m_curveType;

		public VngCurveType VngCurveType => m_curveType;

		public string Name { get; set; }

		public override double MaxX
		{
			get => m_maxX;
			set
			{
				// Only a real change rebuilds the X grid and is broadcast to the group. A graph
				// receiving the same value back should see no change, which ends the echo.
				if( SetProperty( value, ref m_maxX ) )
				{
					UpdateGridX();
					InvokeGroupOffsetsUpdated( maxX: m_maxX );
				}
			}
		}

		/// <summary>
		/// The event is static, so instances subscribe through a weak reference and their handlers
		/// remove themselves once the instance is collected. Handlers filter by group name.
		/// </summary>
		private static event Action<string, double?, double?, double?> GroupOffsetsUpdated;

		/// <summary>
		/// Nothing is broadcast without a group name, so ungrouped graphs stay independent. The
		/// sender's own handler also receives the event.
		/// </summary>
		private void InvokeGroupOffsetsUpdated( double? offsetX = null, double? scrollX = null, double? maxX = null )
		{
			if( !string.IsNullOrEmpty( GroupName ) )
			{
				GroupOffsetsUpdated?.Invoke( GroupName, offsetX, scrollX, maxX );
			}
		}

		private double m_zeroX, m_zeroY;

		public double ZeroX
		{
			get => m_zeroX;
			set => SetProperty( value, ref m_zeroX );
		}

		public double ZeroY
		{
			get => m_zeroY;
			set => SetProperty( value, ref m_zeroY );
		}

		public IObservableCollection<VngCurveViewModel> VngCurveViewModels => m_vngCurveViewModels;

		protected virtual void OnCurveCollectionChanged( bool liveCurves )
		{
		}

		private void OnVisibleHitCurvesCollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args )
		{
			OnCurveCollectionChanged( false );
		}

		/// <summary>
		/// With Ctrl held, this clears the offsets and widens the window to the first curve's full
		/// length. With toEnd, it aligns the right edge with the end of the recording. Otherwise it
		/// returns to the start. A zero total time leaves MaxX and the offset as they are.
		/// </summary>
		public void ResetX( bool toEnd = false )
		{
			if( KeyboardHelper.IsCtrlDown )
			{
				TotalGraphOffsetX = 0;
				var firstCurveViewModel = VngCurveViewModels?.FirstOrDefault();
				var firstCurve = firstCurveViewModel?.VngCurveData;
				var totalTime = firstCurve?.GetTotalTime() ?? TimeSpan.Zero;
				if( totalTime != TimeSpan.Zero )
				{
					MaxX = totalTime.TotalMilliseconds;
				}
			}
			else if( toEnd )
			{
				GraphScrollX = 0d;
				var firstCurveViewModel = VngCurveViewModels?.FirstOrDefault();
				var firstCurve = firstCurveViewModel?.VngCurveData;
				var totalTime = firstCurve?.GetTotalTime() ?? TimeSpan.Zero;
				if( totalTime != TimeSpan.Zero )
				{
					// Example: a 25 s recording with MinX 0 and MaxX 10000 gives an offset of
					// 15000, so the view shows 15000 to 25000 ms.
					GraphOffsetX = totalTime.TotalMilliseconds - Math.Abs( MaxX - MinX );
				}
			}
			else
			{
				TotalGraphOffsetX = 0;
			}
		}

		private double m_graphOffsetX, m_graphScrollX;

		/// <summary>
		/// The visible shift is the offset plus the scroll amount. Any assignment clears both parts
		/// and the assigned value itself is not stored; when both are already zero nothing is
		/// notified or broadcast.
		/// </summary>
		public double TotalGraphOffsetX
		{
			get => m_graphOffsetX + m_graphScrollX;
			set
			{
				if( m_graphOffsetX == 0 && m_graphScrollX == 0 )
				{
					return;
				}

				if( m_graphOffsetX != 0 )
				{
					m_graphOffsetX = 0;
					OnPropertyChanged( "GraphOffsetX" );
				}

				if( m_graphScrollX != 0 )
				{
					m_graphScrollX = 0;
					OnPropertyChanged( "GraphScrollX" );
				}

				OnPropertyChanged( "TotalGraphOffsetX" );
				InvokeGroupOffsetsUpdated( m_graphOffsetX, m_graphScrollX );
			}
		}

		public double GraphOffsetX
		{
			get => m_graphOffsetX;
			set
			{
				if( SetProperty( value, ref m_graphOffsetX ) )
				{
					OnPropertyChanged( "TotalGraphOffsetX" );
					InvokeGroupOffsetsUpdated(offsetX: m_graphOffsetX);
				}
			}
		}

		internal double GraphScrollX
		{
			get => m_graphScrollX;
			set
			{
				// This clamp keeps the total shift from going below zero. For example, with an
				// offset of 2000 a scroll of -3000 becomes -2000, for a total of 0.
				if( m_graphOffsetX + value < 0 )
				{
					value = -m_graphOffsetX;
				}

				if( SetProperty( value, ref m_graphScrollX ) )
				{
					OnPropertyChanged( "TotalGraphOffsetX" );
					InvokeGroupOffsetsUpdated( scrollX: m_graphScrollX );
				}
			}
		}

		private bool m_flowGridX;

		public bool FlowGridX
		{
			get => m_flowGridX;
			set => SetProperty( value, ref m_flowGridX );
		}

		/// <summary>
		/// Converts the cursor from window coordinates to recording time by adding the current
		/// shift.
		/// </summary>
		public override Point ActualCursorPosition => new Point( CursorPosition.X + TotalGraphOffsetX, CursorPosition.Y );

		public override string CursorInfoText
		{
			get
			{
				// Y gets one decimal when the Y span is 20 or less, and is shown as a whole number
				// otherwise.
				var yText = Math.Abs( MaxY - MinY ) <= 20 ? $"{CursorPosition.Y:F1}" : $"{CursorPosition.Y:F0}";

				// X is converted from ms to seconds with three decimals, so a cursor at 500 with a
				// shift of 1500 shows 2.000 s.
				return $"{(CursorPosition.X + TotalGraphOffsetX)/1000d:F03}\u2009s {yText}\u2009{UnitsY ?? string.Empty}";
			}
		}

		private int m_labelStepX = 1000;

		public int LabelStepX
		{
			get => m_labelStepX;
			set => SetProperty( value, ref m_labelStepX );
		}


		private IList<double> m_gridLinesY;

		public IList<double> GridLinesY
		{
			get => m_gridLinesY;
			set => SetProperty( value, ref m_gridLinesY );
		}

		private IList<double> m_gridLabelsY;

		public IList<double> GridLabelsY
		{
			get => m_gridLabelsY;
			set => SetProperty( value, ref m_gridLabelsY );
		}

		protected override void UpdateGridY()
		{
			var yRange = Math.Abs( MaxY - MinY );

			// Velocity curves use steps of 100. Otherwise lines come every 10 above a span of 40,
			// every 5 above 10, and every 1 below that. Labels come every 20 from a span of 100,
			// match the lines above a span of 10, and come every 2 below that.
			var yUnitGrid = m_curveType.IsVelocity() ? 100 : yRange > 40 ? 10 : yRange > 10 ? 5 : 1;
			var yUnitLabelsGrid = m_curveType.IsVelocity() ? 100 : yRange > 10 ? yRange >= 100 ? 20 : yUnitGrid : 2;

			m_gridLinesY = new ObservableCollection<double>();
			m_gridLabelsY = new ObservableCollection<double>();

			// Lines start at 0 and go up, then start one step below 0 and go down, so 0 appears
			// once and the bounds themselves get no line. For example, -40 to 40 gives 0, 10, 20,
			// 30, -10, -20 and -30.
			for( var y = 0.0; y < MaxY; y += yUnitGrid )
			{
				m_gridLinesY.Add( y );
			}

			for( var y = -yUnitGrid; y > MinY; y -= yUnitGrid )
			{
				m_gridLinesY.Add( y );
			}

			for (var y = 0.0; y < MaxY; y += yUnitLabelsGrid)
			{
				m_gridLabelsY.Add( y );
			}

			for (var y = -yUnitLabelsGrid; y > MinY; y -= yUnitLabelsGrid )
			{
				m_gridLabelsY.Add( y );
			}

			OnPropertyChanged( "GridLinesY" );
			OnPropertyChanged( "GridLabelsY" );
		}

		public virtual string OutputFormatString => "{0:F0}";

		private bool m_canScrollX;

		public bool CanScrollX
		{
			get => m_canScrollX;
			// Turning scrolling off also resets the scroll amount, but no change notification is
			// raised for CanScrollX itself.
			set
			{
				m_canScrollX = value;
				if( !m_canScrollX )
				{
					GraphScrollX = 0;
				}
			}
		}

		private void ScrollXBy( double value )
		{
			if( !CanScrollX )
			{
				return;
			}

			// A wheel step while the left button is held cancels scrolling instead of moving.
			if( Mouse.LeftButton == MouseButtonState.Pressed )
			{
				GraphScrollX = 0;
				return;
			}

			var newScrollX = m_graphScrollX + value;
			if( m_graphOffsetX + newScrollX < 0 )
			{
				newScrollX = -m_graphOffsetX;
			}

			GraphScrollX = newScrollX;
		}

		private void ScrollX( double deltaX )
		{
			if( !CanScrollX )
			{
				return;
			}

			var xRange = Math.Abs( MaxX - MinX );
			// Each wheel step moves 100 ms when the window spans less than 10 s, and 1000 ms
			// otherwise. A non-positive delta moves forward in time and a positive delta moves
			// back.
			var scrollBy = xRange < 10000 ? 100 : 1000;
			ScrollXBy( deltaX <= 0 ? scrollBy : -scrollBy );
		}

		/// <summary>
		/// Shift with Ctrl pans the Y window and Shift alone zooms Y; both act only for gaze
		/// curves. Ctrl alone zooms X, and no modifier scrolls X.
		/// </summary>
		public Action<int> MouseScroll => delta =>
		                                  {
			                                  if (KeyboardHelper.IsShiftDown)
			                                  {
				                                  if (KeyboardHelper.IsCtrlDown)
				                                  {
					                                  if (m_curveType.HasGaze())
					                                  {
						                                  var yRange = Math.Abs(MaxY - MinY);
						                                  // The pan step is a tenth of the span. For -40 to 40
						                                  // that is 8, and the limits keep MaxY below the span
						                                  // and MinY above its negative.
						                                  var scrollBy = yRange / 10;
						                                  if (delta > 0)
						                                  {
							                                  if (MaxY + scrollBy < yRange)
							                                  {
								                                  MaxY += scrollBy;
								                                  MinY += scrollBy;
							                                  }
						                                  }
						                                  else
						                                  {
							                                  if (MinY - scrollBy > -yRange)
							                                  {
								                                  MaxY -= scrollBy;
								                                  MinY -= scrollBy;
							                                  }
						                                  }
					                                  }
				                                  }
				                                  else
				                                  {
					                                  if (m_curveType.HasGaze())
					                                  {
						                                  if (delta > 0)
						                                  {
							                                  // This is a symmetric zoom of 5 on each side that
							                                  // keeps MaxY between 5 and 70. The fields are
							                                  // written directly, so the grid and notifications
							                                  // are refreshed by hand, and that happens for every
							                                  // curve type.
							                                  if (m_maxY < 70)
							                                  {
								                                  m_maxY += 5;
								                                  m_minY -= 5;
							                                  }
						                                  }
						                                  else
						                                  {
							                                  if (m_maxY > 5)
							                                  {
								                                  m_maxY -= 5;
								                                  m_minY += 5;
							                                  }
						                                  }
					                                  }
					                                  UpdateGridY();
					                                  OnPropertyChanged("MaxY");
					                                  OnPropertyChanged("MinY");
				                                  }
				                                  return;
			                                  }

			                                  if (KeyboardHelper.IsCtrlDown)
			                                  {
				                                  // x is the mouse's fraction across the window.
				                                  // Scrolling by x times the 1000 ms change in width
				                                  // keeps the time under the mouse in place.
				                                  var x = (MousePosition.X - MinX) / (MaxX - MinX);
				                                  if (delta > 0)
				                                  {
					                                  MaxX += 1000;
					                                  if (CanScrollX)
					                                  {
						                                  ScrollXBy(-x * 1000);
					                                  }
				                                  }
				                                  else
				                                  {
					                                  if (MaxX - MaxY > 1000)
					                                  {
						                                  MaxX -= 1000;
						                                  if (CanScrollX)
						                                  {
							                                  ScrollXBy(x * 1000);
						                                  }
					                                  }
				                                  }
				                                  return;
			                                  }

			                                  ScrollX(delta);
		                                  };

		public Action<double, double> TouchScroll => (deltaX, deltaY) => {};

		private int? m_autoScrollJumpPct;

		public int? AutoScrollJumpPercent
		{
			get { return m_autoScrollJumpPct; }
			set { SetProperty(value, ref m_autoScrollJumpPct); }
		}

		private void OnGroupOffsetsUpdated( string groupName, double? offsetX, double? scrollX, double? maxX )
		{
			// Only the values that are present are applied. They go through the setters so that
			// notifications fire, and the cursor text is refreshed because it depends on the
			// shift.
			if( !string.IsNullOrEmpty( GroupName ) &&GroupName.Equals( groupName ) ){
				if( offsetX.HasValue )
				{
					GraphOffsetX = offsetX.Value;
				}
				if( scrollX.HasValue )
				{
					GraphScrollX = scrollX.Value;
				}
				if( maxX.HasValue )
				{
					MaxX = maxX.Value;
				}
				OnPropertyChanged("CursorInfoText");
			}
		}

		private void LeftMouseDown( Point point )
		{
			// The hit zones are 5% of each span around the zero line. With spans of 10000 and 80,
			// a click at (-200, 1) near ZeroY 0 falls in the left zone and resets to the start,
			// while a click just inside MaxX resets to the end.
			var xMax = (MaxX - MinX) * 0.05;
			var yMax = Math.Abs( MaxY - MinY ) * 0.05;
			if ( ( point.X > ( 0 - xMax ) ) && ( point.X <= ( 0 ) ) && ( point.Y > ( m_zeroY - yMax ) ) && ( point.Y < ( m_zeroY + yMax ) ) )
			{
				ResetX();
			}
			else if( ( point.X > ( MaxX - xMax ) ) && ( point.X <= ( MaxX ) ) && ( point.Y > ( m_zeroY - yMax ) ) && ( point.Y < ( m_zeroY + yMax ) ) )
			{
				ResetX(true);
			}
		}

		public GenericManualCommand<Point> LeftDownCommand { get; set; }

		public GenericManualCommand<Point> LeftUpCommand { get; set; }

		public VngGraphViewModel( EyeSide eyeSide, VngCurveType vngCurveType,
		                          IObservableCollection<VngCurveViewModel> vngCurveViewModels )
		{

			m_eyeSide = eyeSide;
			m_curveType = vngCurveType;
			// A curve passes when its EyeSide + 1 and the graph's eyeSide + 1 share a bit, and
			// when its type shares a flag with the graph's type mask.
			m_vngCurveViewModels = new FilteredObservableCollection<VngCurveViewModel>(
				vngCurveViewModels,
				c => ( ( ( (int)c.EyeSide + 1 ) & ( (int)eyeSide + 1 ) ) != 0 ) &&
				     ( ( c.VngCurveType & vngCurveType ) != 0 ) );
			
			m_minX = 0;
			// The default window is 0 to 10000 ms.
			m_maxX = 10000;
			
			m_zeroY = 0;

			m_unitsX = "t";
			// The 0 to 700 velocity range applies only on an exact match with Velocity. Any other
			// type gets ±40 with H or V degree units.
			if (vngCurveType == Module.ViewModels.Vng.VngCurveType.Velocity)
			{
				m_minY = 0;
				m_maxY = 700;
				m_unitsY = "v";
			}
			else
			{
				m_minY = -40;
				m_maxY = 40;
				m_unitsY = ( vngCurveType.IsHorizontal() ? "H" : "V") + "°";
			}

			// This runs after the ranges are set, so the grids are built from them.
			UpdateGrids();

			LeftDownCommand = new GenericManualCommand<Point>( LeftMouseDown );
			// Subscribing through a weak reference keeps the static event from holding this instance.
			var weakThis = new WeakReference<VngGraphViewModel>( this );
			// The handler is first declared as null so that the lambda can refer to itself and
			// unsubscribe once the target has been collected.
			Action<string, double?, double?, double?> handler = null;
			handler = ( groupName, offsetX, scrollX, maxX ) =>
			{
				if( weakThis.TryGetTarget( out var target ) )
				{
					target.OnGroupOffsetsUpdated( groupName, offsetX, scrollX, maxX );
				}
				else
				{
					GroupOffsetsUpdated -= handler;
				}
			};
			GroupOffsetsUpdated += handler;
		}
	}
}
