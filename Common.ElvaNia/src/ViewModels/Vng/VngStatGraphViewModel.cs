/*
 * Draws a statistics graph with numeric axes. It builds grid lines and labelled ticks for both
 * axes from the axis ranges, and picks step sizes from each span. Subclasses can override the
 * label steps and label ranges. Curves are shown through a DataTemplate that creates the control
 * type given by CurveType and binds its view model property to each item.
 */
using System.Collections.Generic;
using System;
using System.Windows;
using System.Linq;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.Views.Vng;

namespace Common.ElvaNia.Module.ViewModels.Vng
{
	public class VngStatGraphViewModel : BaseGraphViewModel
	{
		public VngStatGraphViewModel( IList<IVngStatCurveViewModel> curveViewModels = null )
		{
			VngStatCurveViewModels = curveViewModels;
		}

		/// <summary>
		/// The ranges are written directly and then the grids are built; the other constructor
		/// builds no grids.
		/// </summary>
		public VngStatGraphViewModel( double minX, double maxX, double minY, double maxY )
			: this( (IList<IVngStatCurveViewModel>)null )
		{
			m_minX = minX;
			m_maxX = maxX;
			m_minY = minY;
			m_maxY = maxY;
			UpdateGrids();
		}

		public virtual string Name { get; set; }

		public virtual string GridLabelFormatX { get; set; } = "{0:#.0}";

		public virtual string GridLabelFormatY { get; set; } = "{0:0}";

		protected IList<IVngStatCurveViewModel> m_vngStatCurveViewModels;

		protected double m_zeroX, m_zeroY;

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

		/// <summary>
		/// ShowZeroX depends on ZeroY and ShowZeroY depends on ZeroX. Each is true only when that
		/// value is nonzero, and neither raises its own change notification.
		/// </summary>
		public virtual bool ShowZeroX => !ZeroY.Equals( 0 );

		public virtual bool ShowZeroY => !ZeroX.Equals( 0 );

		protected IList<double> m_gridLinesX;

		public IList<double> GridLinesX => m_gridLinesX;

		protected IList<double> m_gridLinesY;

		public IList<double> GridLinesY => m_gridLinesY;

		protected IList<Tuple<double, string>> m_gridLabelsX;

		public IList<Tuple<double, string>> GridLabelsX => m_gridLabelsX;

		protected IList<Tuple<double, string>> m_gridLabelsY;

		public IList<Tuple<double, string>> GridLabelsY => m_gridLabelsY;

		protected virtual double? LabelXUnit { get; set; } = null;

		protected virtual double? LabelYUnit { get; set; } = null;

		protected virtual (double Min, double Max)? LabelsXRange { get; set; } = null;

		protected virtual (double Min, double Max)? LabelsYRange { get; set; } = null;

		protected override void UpdateGridX()
		{
			var xRange = Math.Abs( MaxX - MinX );

			// Steps are 0.1 below a span of 2, 1 up to 20, and 10 beyond that. LabelXUnit
			// overrides only the label step.
			var xUnitGrid = xRange < 2 ? 0.1 : xRange <= 20 ? 1 : 10;
			var xUnitLabelsGrid = LabelXUnit.GetValueOrDefault( xRange < 2 ? 0.1 : xRange <= 20 ? 1 : 10 );
			var xMin = Math.Min( MinX, MaxX );
			var xMax = Math.Max( MinX, MaxX );

			m_gridLinesX = new List<double>();
			// Lines start one step past the minimum and stop before the maximum, so 0 to 5 gives
			// lines at 1, 2, 3 and 4. Labels cover the same points unless LabelsXRange sets their
			// ends.
			for(var x = xMin + xUnitGrid; x < xMax; x += xUnitGrid)
			{
				m_gridLinesX.Add( x );
			}

			m_gridLabelsX = new List<Tuple<double, string>>();
			for (var x = LabelsXRange?.Min ?? (xMin + xUnitLabelsGrid); x <= ( LabelsXRange?.Max ?? (xMax - xUnitLabelsGrid)); x += xUnitLabelsGrid)
			{
				// Rounding removes the floating error that builds up from repeated 0.1 steps, so
				// 0.30000000000000004 becomes 0.3. Because x is the loop variable, the rounded
				// value also feeds the next step.
				x = Math.Round( x, 3 );
				m_gridLabelsX.Add( new Tuple<double, string>( x, string.Format( GridLabelFormatX, x ) ) );
			}

			OnPropertyChanged( "GridLinesX" );
			OnPropertyChanged( "GridLabelsX" );
		}

		protected override void UpdateGridY()
		{
			var yRange = Math.Abs( MaxY - MinY );

			// For example, 0 to 100 gives lines every 10 at 10 through 90.
			var yUnitGrid = yRange < 2 ? 0.1 : yRange <= 20 ? 1 : yRange < 150 ? 10 : 20;
			// Label steps can be coarser than line steps. A span of 20 gives lines every 1 and
			// labels every 5, so a range of 0 to 20 labels 5, 10 and 15; up to a span of 10 labels
			// follow the lines, so -2 to 2 labels -1, 0 and 1.
			var yUnitLabelsGrid = LabelYUnit.GetValueOrDefault( yRange < 2 ? 0.1 : yRange <= 10 ? 1 : yRange <= 20 ? 5 : yRange < 150 ? 10 : 20 );
			var yMin = Math.Min( MinY, MaxY );
			var yMax = Math.Max( MinY, MaxY );

			m_gridLinesY = new List<double>();
			for (var y = yMin + yUnitGrid; y < yMax; y += yUnitGrid)
			{
				m_gridLinesY.Add( y );
			}

			m_gridLabelsY = new List<Tuple<double, string>>();
			// Unlike X, the Y label values are not rounded before formatting.
			for (var y = LabelsYRange?.Min ?? (yMin + yUnitLabelsGrid); y <= (LabelsYRange?.Max ?? (yMax - yUnitLabelsGrid)); y += yUnitLabelsGrid)
			{
				m_gridLabelsY.Add( new Tuple<double, string>( y, string.Format( GridLabelFormatY, y ) ) );
			}

			OnPropertyChanged( "GridLinesY" );
			OnPropertyChanged( "GridLabelsY" );
		}

		public override string CursorInfoText => $"{CursorPosition.X:0.00}\u2009{UnitsX ?? string.Empty} {CursorPosition.Y:0}\u2009{UnitsY ?? string.Empty}";

		protected IList<IList<Point>> m_norms;

		public IList<IList<Point>> Norms
		{
			get => m_norms;
			set => SetProperty( value, ref m_norms );
		}

		public IList<IVngStatCurveViewModel> VngStatCurveViewModels
		{
			get => m_vngStatCurveViewModels;
			set => SetProperty( value, ref m_vngStatCurveViewModels );
		}

		public virtual Type CurveType => typeof(CaloricStatCurve);

		public virtual DataTemplate CurveDataTemplate
		{
			get
			{
				// Each read builds and seals a new template. Subclasses change the created control
				// by overriding CurveType.
				var factory = new FrameworkElementFactory( CurveType );
				factory.SetBinding( VngStatCurve.VngStatCurveViewModelProperty, new System.Windows.Data.Binding( "." ) );

				var template = new DataTemplate() { DataType = typeof(IVngStatCurveViewModel), VisualTree = factory, };
				template.Seal();
				return template;
			}
		}

		protected string m_labelY2;

		public virtual string LabelY2
		{
			get => m_labelY2;
			set => SetProperty( value, ref m_labelY2 );
		}

		protected UIElement m_contentView;

		public UIElement ContentView
		{
			get => m_contentView;
			set => SetProperty( value, ref m_contentView );
		}
	}
}
