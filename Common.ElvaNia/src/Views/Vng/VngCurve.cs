/*
 * Plots eye-tracking samples from the bound curve view model as points against milliseconds since
 * a zero time, with optional triangle markers for saccades. Changes on the curve view model and on
 * the owning graph's view model both lead to Build or Update. These append samples that fall
 * inside the window MinX..MaxX shifted by OffsetX, then trim what has scrolled off the left edge.
 * When new data arrives, AutoScroll writes GraphOffsetX on the graph view model, and a
 * TotalGraphOffsetX change sets OffsetX and rebuilds. m_zeroTime persists across updates and is
 * reset only by ClearAll.
 */
using Common.Data.Vng;
using Common.ElvaNia.Module.ViewModels.Vng;
using Seldavex.MvvmTools.Collections;
using Seldavex.WpfGraph;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Common.ElvaNia.Module.Views.Vng {
	public class VngCurve : GenericGraphCurve<VngGraphPoint> {
		/// <summary>
		/// Time of the first sample seen since the last ClearAll; every X value is milliseconds
		/// after it, and default(DateTime) means Update should take it from the first sample.
		/// </summary>
		private DateTime m_zeroTime;
		/// <summary>
		/// Taken from the new graph's DataContext in OnGraphChanged; supplies the offsets and the
		/// auto-scroll jump.
		/// </summary>
		private VngGraphViewModel m_vngGraphViewModel = null;

		#region Dependency Properties
		public static readonly DependencyProperty VngCurveViewModelProperty =
			DependencyProperty.Register("VngCurveViewModel", typeof(VngCurveViewModel), typeof(VngCurve), new PropertyMetadata(null, OnVngCurveViewModelPropertyCallback));
		/// <summary>
		/// Opacity used while the view model reports IsFaded; otherwise 1.
		/// </summary>
		private const double c_FadingTransparency = 0.25;

		static VngCurve() {
		}
		#endregion


		/// <summary>
		/// Canvas of saccade markers, attached to the curve or detached by ShowSaccades; Update
		/// fills it only when the view model's ShowSaccades is set.
		/// </summary>
		readonly GraphCanvas m_saccades = new GraphCanvas(true);

		public VngCurve() : base(true) {
			IsHitTestVisible = true;
		}

		/// <summary>
		/// Moves group membership from the old graph to the new one and moves the view model
		/// subscription, so changes to the old graph's view model no longer trigger rebuilds.
		/// </summary>
		protected override void OnGraphChanged(Graph oldGraph, Graph newGraph) {
			if (oldGraph != null) oldGraph.RemoveFromGroup<VngCurve>(this);
			if (m_vngGraphViewModel != null)
				m_vngGraphViewModel.PropertyChanged -= OnVngGraphViewModelPropertyChanged;

			if (newGraph != null) {
				if (newGraph.DataContext is VngGraphViewModel vm) {
					m_vngGraphViewModel = vm;
					m_vngGraphViewModel.PropertyChanged += OnVngGraphViewModelPropertyChanged;
				}
				newGraph.AddToGroup<VngCurve>(this);
			}
		}

		public VngCurveViewModel VngCurveViewModel {
			get { return (VngCurveViewModel)GetValue(VngCurveViewModelProperty); }
			set { SetValue(VngCurveViewModelProperty, value); }
		}

		/// <summary>
		/// Unsubscribes and clears for the old view model. For the new one it subscribes, builds a
		/// frozen stroke (black when Color is null), and runs ClearAll before Build so the zero
		/// time comes from the new data.
		/// </summary>
		private static void OnVngCurveViewModelPropertyCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args) {
			VngCurve vngCurve = dependencyObject as VngCurve;
			if (vngCurve == null) return;

			if (args.OldValue is VngCurveViewModel vmOld) {
				vngCurve.ClearAll();
				vmOld.PropertyChanged -= vngCurve.OnVmCurveViewModelPropertyChanged;
			}

			if (args.NewValue is VngCurveViewModel vm) {
				vm.PropertyChanged += vngCurve.OnVmCurveViewModelPropertyChanged;
				vngCurve.Stroke = new SolidColorBrush(vm.Color ?? Colors.Black);
				vngCurve.Stroke.Freeze();
				vngCurve.ClearAll();
				vngCurve.Build();
				vngCurve.StrokeThickness = vm.LineThickness;
				vngCurve.UpdateHighlighting();
			}
		}

		public static readonly DependencyProperty ShowSaccadesProperty =
			DependencyProperty.Register("ShowSaccades", typeof(bool), typeof(VngCurve), new PropertyMetadata(false, OnShowSaccadesPropertyCallback));

		public bool ShowSaccades {
			get { return (bool)GetValue(ShowSaccadesProperty); }
			set { SetValue(ShowSaccadesProperty, value); }
		}

		private static void OnShowSaccadesPropertyCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args) {
			VngCurve vngCurve = dependencyObject as VngCurve;
			if (vngCurve == null) return;
			if ((bool)args.NewValue) {
				vngCurve.Add(vngCurve.m_saccades);
				vngCurve.m_saccades.IsShown = (bool)args.NewValue;
			}
			else
				vngCurve.Remove(vngCurve.m_saccades);
		}

		public static readonly DependencyProperty ScrollJumpPercentProperty =
			DependencyProperty.Register("ScrollJumpPercent", typeof(int?), typeof(VngCurve));

		public int? ScrollJumpPercent {
			get { return (int?)GetValue(ScrollJumpPercentProperty); }
			set { SetValue(ScrollJumpPercentProperty, value); }
		}

		/// <summary>
		/// Both when no view model is bound.
		/// </summary>
		private EyeSide EyeSide => VngCurveViewModel?.EyeSide ?? EyeSide.Both;

		/// <summary>
		/// Only Right selects the right eye; Left and Both read the left eye.
		/// </summary>
		private EyeData GetEyeData(EyesData eyesData) {
			return EyeSide == EyeSide.Right ? eyesData?.Right : eyesData?.Left;
		}

		/// <summary>
		/// Target types read the target position, 0 without a target; other types are resolved on
		/// the selected eye.
		/// </summary>
		private double GetValue(EyesData eyesData) {
			var type = VngCurveViewModel?.VngCurveType;
			if (type != null) {
				switch (type.Value) {
					case VngCurveType.HorizontalTargetAngle: return eyesData.Target?.X ?? 0;
					case VngCurveType.VerticalTargetAngle: return eyesData.Target?.Y ?? 0;
				}
			}
			return GetValue(GetEyeData(eyesData));
		}

		/// <summary>
		/// Types other than the two gaze angles plot 0.
		/// </summary>
		private double GetValue(EyeData eyeData) {
			var type = VngCurveViewModel?.VngCurveType;
			if (type != null) {
				switch (type.Value) {
					case VngCurveType.HorizontalGazeAngle: return eyeData.X;
					case VngCurveType.VerticalGazeAngle: return eyeData.Y;
				}
			}
			return 0;
		}

		/// <summary>
		/// A MaxX change only needs a rebuild over the new window; an offset change first moves
		/// OffsetX so the rebuild covers the scrolled range.
		/// </summary>
		private void OnVngGraphViewModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
			switch (args.PropertyName) {
				case nameof(VngGraphViewModel.MaxX):
					Build();
					break;
				case nameof(VngGraphViewModel.TotalGraphOffsetX):
					OffsetX = m_vngGraphViewModel.TotalGraphOffsetX;
					Build();
					break;
			}
		}

		private void OnVmCurveViewModelPropertyChanged(object sender, PropertyChangedEventArgs args) {
			// Events may arrive off the UI thread, so the handler re-posts itself to the
			// dispatcher before touching brushes or children.
			if (!Dispatcher.CheckAccess()) {
				Dispatcher.BeginInvoke(new Action(() => OnVmCurveViewModelPropertyChanged(sender, args)));
				return;
			}

			switch (args.PropertyName) {
				case nameof(VngCurveViewModel.IsFaded):
					Transparency = VngCurveViewModel.IsFaded ? c_FadingTransparency : 1;
					break;
				case nameof(VngCurveViewModel.Color):
					if (VngCurveViewModel.Color != null) {
						Stroke = new SolidColorBrush(VngCurveViewModel.Color ?? Colors.Black);
						Stroke.Freeze();
					}
					break;
				case nameof(VngCurveViewModel.IsHighlighted):
					UpdateHighlighting();
					break;
				// New data appends through Update with liveUpdate set, so AutoScroll can follow
				// the newest sample.
				case nameof(VngCurveViewModel.VngCurveData):
				case nameof(VngCurveViewModel.CurveData):
					Update(true);
					break;

				case nameof(VngCurveViewModel.IsShown):
					var visibility = VngCurveViewModel.IsShown ? Visibility.Visible : Visibility.Hidden;
					m_saccades.Visibility = visibility;
					break;
				case nameof(VngCurveViewModel.LineThickness):
					StrokeThickness = VngCurveViewModel.LineThickness;
					break;
			}
		}

		private void CreateBarLines(VngCurveViewModel curveVm) {
		}

		/// <summary>
		/// With no points left, Update refills from the window's left edge instead of appending.
		/// </summary>
		private void Build() {
			GraphPoints.Clear();
			m_saccades.Clear();
			Update();
		}

		/// <summary>
		/// Also zeroes the graph's GraphOffsetX and the zero time, so the next Update restarts time
		/// at the first sample.
		/// </summary>
		private void ClearAll() {
			GraphPoints.Clear();
			m_saccades.Clear();
			OffsetX = 0;
			if (m_vngGraphViewModel != null) m_vngGraphViewModel.GraphOffsetX = 0;
			m_zeroTime = default(DateTime);
		}

		private void Update(bool liveUpdate = false) {
			if (Graph == null)
				return;

			var curveVm = VngCurveViewModel;
			IList<EyesData> eyesList = curveVm?.VngCurveData?.EyesList;
			if (eyesList == null || !eyesList.Any()) {
				ClearAll();
				return;
			}

			DateTime lastTime;

			// Locking the list keeps a writer that locks the same list from changing it during the
			// scan.
			lock (eyesList) {
				if (m_zeroTime == default(DateTime))
					m_zeroTime = eyesList.First().DateTime;
				lastTime = eyesList.Last().DateTime;

				TrimExpired();

				int start = -1;
				// Scans back from the end to the first index whose previous sample is at or before
				// the last plotted time, or to 0. Example: samples at 0, 10, 20, 30 ms with the
				// last point at 20 stop at index 3, so only 30 is added.
				if (GraphPoints.Any()) {
					var lastPtTime = GraphPoints.Last().Time;
					for (start = eyesList.Count - 1; start > 0; start--) {
						if (eyesList[start - 1].DateTime <= lastPtTime)
							break;
					}
				}
				else {
					// Finds the first sample at or past the left edge, then steps back one so the
					// line enters from outside the window. Example: MinX 0, OffsetX 5000, and the
					// first sample at or past 5000 ms at index 50 give a start of 49.
					var minMs = Graph.MinX + OffsetX;
					start = 0;
					for (start = 0; start < eyesList.Count; start++) {
						if ((eyesList[start].DateTime - m_zeroTime).TotalMilliseconds >= minMs)
							break;
					}

					if (start > 0)
						start--;
				}

				// Appending stops at the first sample beyond the right edge.
				var maxms = Graph.MaxX + OffsetX;
				for (; start < eyesList.Count; start++) {
					EyesData eyesData = eyesList[start];
					var ms = (eyesData.DateTime - m_zeroTime).TotalMilliseconds;
					if (ms > maxms)
						break;

					// Target curves skip samples without a target.
					if (curveVm.VngCurveType.IsTarget()) {
						if (eyesData.Target != null)
							GraphPoints.Add(new VngGraphPoint(ms, GetValue(eyesData), eyesData.DateTime));

					}
					else {
						EyeData eyeData = GetEyeData(eyesData);
						// Skips samples with no data for the eye, and samples where IsBlinking and
						// EyeState.IsBlinking() are both true.
						if (eyeData != null && (!eyeData.IsBlinking || !eyeData.EyeState.IsBlinking())) {
							if (eyeData != null)
								GraphPoints.Add(new VngGraphPoint(ms, GetValue(eyeData), eyesData.DateTime));
						}
					}
				}
			}

			// Markers are rebuilt in full on each update, while points are appended.
			if (curveVm.ShowSaccades) {
				m_saccades.Clear();
				if (curveVm.VngCurveData?.Saccades != null) {
					// Eye indexes 0 and 1 are tested against bits 1 and 2 of the EyeSide value
					// plus one; an eye whose bit is clear is skipped.
					for (int eyeIdx = 0; eyeIdx < 2; eyeIdx++) {
						if ((((int)EyeSide + 1) & (eyeIdx + 1)) == 0)
							continue;

						var saccades = curveVm.VngCurveData.Saccades.Saccades[eyeIdx];
						if (saccades == null)
							continue;

						foreach (var saccade in saccades) {
							double offsetY = eyeIdx == 1 ? Graph.GetGroup<VngCurve>(true).Count - 1 : 0;
							m_saccades.Add(CreateSaccade(saccade), -1);
						}
					}
				}
			}

			// Only data updates scroll; rebuilds after offset changes don't, so a scroll does not
			// trigger another scroll.
			if (liveUpdate) AutoScroll(lastTime);
		}

		/// <summary>
		/// With a jump percentage (this curve's, else the graph view model's), once the newest
		/// sample passes the right edge the offset advances by that share of the window width,
		/// rounded down to whole seconds. Example: window 0..10000, jump 25, offset 20000, newest
		/// sample at 30500 ms gives 20000 + 2 * 1000 = 22000. Without a jump, the newest sample is
		/// kept at the right edge. Offsets that are not positive are never written.
		/// </summary>
		private void AutoScroll(DateTime endDataTime) {
			if (GraphPoints.Any()) {
				double offsetX = 0;
				int? jump = ScrollJumpPercent ?? m_vngGraphViewModel?.AutoScrollJumpPercent;
				if (jump != null && jump != 0) {
					var offset = m_vngGraphViewModel.TotalGraphOffsetX;
					var overString = (endDataTime - m_zeroTime).TotalMilliseconds - offset - Graph.MaxX;
					if (overString > 0) {
						offsetX = offset + (int)((Graph.MaxX - Graph.MinX) * jump.Value / 100 / 1000) * 1000;
					}
				} else {
					offsetX = (endDataTime - m_zeroTime).TotalMilliseconds - Graph.MaxX;
				}
				
				if (offsetX > 0)
					m_vngGraphViewModel.GraphOffsetX = offsetX;
			}
		}

		/// <summary>
		/// Counts the points and markers left of the window's left edge and removes that many from
		/// the front, which relies on both lists being in time order.
		/// </summary>
		private void TrimExpired() {
			double minms = Graph.MinX + OffsetX;

			int expiredCount = 0;
			for (int i = 0; i < GraphPoints.Count; i++) {
				if (GraphPoints[i].X < minms)
					expiredCount++;
			}

			if (expiredCount != 0)
				GraphPoints.RemoveRange(0, expiredCount);

			expiredCount = 0;
			for (int i = 0; i < m_saccades.Count; i++) {
				var saccade = m_saccades[i] as VngSaccade;
				if (saccade.X < minms)
					expiredCount++;
			}

			if (expiredCount > 0)
				m_saccades.Children.RemoveRange(0, expiredCount);
		}

		/// <summary>
		/// Triangle markers 7 screen units wide; with screen Y growing downward, the Up shape
		/// points above its base and the Dn shape below it.
		/// </summary>
		const double SaccadeScreenSize = 7;
		PointCollection m_saccadePointDn = new PointCollection() { new Point(0, 0), new Point(SaccadeScreenSize, 0), new Point(3.5, 1 * SaccadeScreenSize) };
		PointCollection m_saccadePointUp = new PointCollection() { new Point(0, 0), new Point(SaccadeScreenSize, 0), new Point(3.5, -1 * SaccadeScreenSize) };

		/// <summary>
		/// Places the marker at the saccade start, shifted 5 against its direction. offsetY moves
		/// it down by that many marker heights plus 2. Fill is a frozen clone of the current
		/// stroke, so a later colour change leaves existing markers unchanged.
		/// </summary>
		private VngSaccade CreateSaccade(SaccadeData data, double offsetY = 0) {
			double ms = (data.BeginPoint.DateTime - m_zeroTime).TotalMilliseconds;
			var time = data.BeginPoint.DateTime;

			var marker = new Polygon() {
				Fill = Stroke.Clone(),
				Points = data.Direction > 0 ? m_saccadePointUp : m_saccadePointDn
			};
			marker.Fill.Freeze();

			var saccade = new VngSaccade {
				Content = marker,
				ContentType = ContentType.Saccade,
				Time = time,
				X = ms,
				Y = data.BeginPoint.EyeAngle + -data.Direction * 5,
				OrigoPosition = OPosition.MiddleCenter,
				ScreenOffsetY = 2 + offsetY * SaccadeScreenSize
			};

			// Enter and leave show and hide the detail lines for a marker.
			saccade.MouseEnter += OnSaccadeMouseEnter;
			saccade.MouseLeave += OnSaccadeMouseLeave;
			saccade.MouseDown += OnSaccadeMouseDown;
			saccade.MouseMove += OnSaccadeMouseMove;
			return saccade;
		}

		private void OnSaccadeMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
		}

		private void OnSaccadeMouseDown(object sender, System.Windows.Input.MouseEventArgs e) {
			VngSaccade saccade = sender as VngSaccade;
		}

		/// <summary>
		/// Finds the hovered saccade by start time in the list indexed by (int)EyeSide. Draws a
		/// thick line from its start to its end and, when SpvPoint.Indx is above 0, a thinner line
		/// from the end to that point.
		/// </summary>
		private void OnSaccadeMouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
			VngSaccade saccade = sender as VngSaccade;
			var vm = VngCurveViewModel;
			var saccades = vm?.VngCurveData?.Saccades;
			if (saccades == null)
				return;

			var eyeSaccadeList = saccades.Saccades[(int)EyeSide];
			SaccadeData sacData = eyeSaccadeList?.FirstOrDefault(s => s.BeginPoint.DateTime == saccade.Time);
			if (sacData == null)
				return;

			m_saccadeLine.X1 = saccade.X;
			m_saccadeLine.Y1 = sacData.BeginPoint.EyeAngle;
			m_saccadeLine.X2 = (sacData.EndPoint.DateTime - m_zeroTime).TotalMilliseconds;
			m_saccadeLine.Y2 = sacData.EndPoint.EyeAngle;
			Add(m_saccadeLine, -1);

			if (sacData.SpvPoint.Indx > 0) {
				m_saccadeLineSpv.X1 = m_saccadeLine.X2;
				m_saccadeLineSpv.Y1 = m_saccadeLine.Y2;
				m_saccadeLineSpv.X2 = (sacData.SpvPoint.DateTime - m_zeroTime).TotalMilliseconds;
				m_saccadeLineSpv.Y2 = sacData.SpvPoint.EyeAngle;
				Add(m_saccadeLineSpv, -1);
			}
		}

		private void OnSaccadeMouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
			// Both are removed, although the thinner line is added only when the saccade has an
			// SPV point.
			Remove(m_saccadeLine);
			Remove(m_saccadeLineSpv);
		}

		/// <summary>
		/// Single shared line shapes, reused on every hover.
		/// </summary>
		GraphLine m_saccadeLine = new GraphLine() { Stroke = Brushes.Black, StrokeThickness = 4, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };
		GraphLine m_saccadeLineSpv = new GraphLine() { Stroke = Brushes.Black, StrokeThickness = 2, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };

		private VngGraphViewModel VngGraphViewModel => m_vngGraphViewModel;

		private void UpdateHighlighting() {
		}
	}
}
