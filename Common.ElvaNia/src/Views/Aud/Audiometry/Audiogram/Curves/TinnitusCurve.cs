/*
 * Draws tinnitus pitch points as ear-specific tinnitus symbols on a graph canvas. The ear side,
 * point collection and symbol size properties all lead to a full rebuild through
 * BuildLinesAndSymbols. So do collection changes, property changes on single points, graph scale
 * changes and changes to the symbol set or BC line type in the symbol manager. A rebuild removes
 * every symbol held in m_tinSymbols from the canvas. It then creates a GraphContent for each point
 * and ear that is shown and has a level, and adds them back in creation order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Config.TestSettings;
using Common.Data.Helpers;
using Common.Data.Tinnitus;
using Common.Interfaces.Enums;
using Common.Interfaces.Symbol;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Seldavex.WpfGraph;

namespace Common.ElvaNia.Module.Views.Aud.Audiometry.Audiogram.Curves
{
    public class TinnitusCurve : GraphCanvas
    {
        #region DependencyProperty's

        /// <summary>
        /// Defaults to Both; AddSymbol creates a symbol only for ear sides that this value
        /// includes, so changing it rebuilds the curve.
        /// </summary>
        public static readonly DependencyProperty EarsideProperty =
            DependencyProperty.Register("Earside", typeof(Earside), typeof(TinnitusCurve),
                new FrameworkPropertyMetadata(Earside.Both, OnEarsidePropertyChangedCallback));
        /// <summary>
        /// Defaults to null, which leaves the curve empty; the change callback moves the collection
        /// and element handlers from the old collection to the new one.
        /// </summary>
        public static readonly DependencyProperty TinnitusPointsProperty =
            DependencyProperty.Register("TinnitusPoints", typeof(IObservableCollection<TinnitusPoint>), typeof(TinnitusCurve),
                new FrameworkPropertyMetadata(null, OnTinCurveDataPropertyChangedCallback));
        /// <summary>
        /// DefaultSymbolSize is a const, so it can be used here even though it is declared below;
        /// the effective size is scaled by the graph in ActualSymbolSize.
        /// </summary>
        public static readonly DependencyProperty SymbolSizeProperty =
            DependencyProperty.Register("SymbolSize", typeof(double), typeof(TinnitusCurve),
                new FrameworkPropertyMetadata(DefaultSymbolSize, OnSymbolSizePropertyChangedCallback));
        private const double DefaultSymbolSize = 15;



        public Earside Earside
        {
            get { return (Earside)GetValue(EarsideProperty); }
            set { SetValue(EarsideProperty, value); }
        }

        public IObservableCollection<TinnitusPoint> TinnitusPoints
        {
            get { return (IObservableCollection<TinnitusPoint>)GetValue(TinnitusPointsProperty); }
            set { SetValue(TinnitusPointsProperty, value); }
        }

        public double SymbolSize
        {
            get { return (double)GetValue(SymbolSizeProperty); }
            set { SetValue(SymbolSizeProperty, value); }
        }

        /// <summary>
        /// The size is fixed into each symbol UI when it is created, so a new size only shows after
        /// a rebuild.
        /// </summary>
        private static void OnSymbolSizePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is TinnitusCurve curve))
                return;

            // updated symbol size
            curve.BuildLinesAndSymbols();
        }


        private static void OnEarsidePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (!(dependencyObject is TinnitusCurve curve))
                return;

            curve.BuildLinesAndSymbols();
        }

        /// <summary>
        /// Watches property changes on the elements of the current TinnitusPoints collection; it is
        /// disposed and replaced whenever the collection instance is swapped.
        /// </summary>
        private Seldavex.MvvmTools.Collections.CollectionElementPropertyObserver<TinnitusPoint> m_dataPointsObserver;

        private static void OnTinCurveDataPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var curve = dependencyObject as TinnitusCurve;
            if (curve == null) return;

            // Handlers on the old collection are removed before hooking the new one, so a replaced
            // collection no longer triggers rebuilds and the element observer does not stay alive.
            if (args.OldValue is IObservableCollection<TinnitusPoint> oldTinCCollection)
            {
                oldTinCCollection.CollectionChanged -= curve.OnPointsCollectionChanged;
                if (curve.m_dataPointsObserver != null)
                {
                    curve.m_dataPointsObserver.Dispose();
                    curve.m_dataPointsObserver = null;
                }
            }

            if (args.NewValue is IObservableCollection<TinnitusPoint> newTinCCollection)
            {
                curve.m_dataPointsObserver = new CollectionElementPropertyObserver<TinnitusPoint>(newTinCCollection,curve.OnTinDataPointPropertyChanged);
                newTinCCollection.CollectionChanged += curve.OnPointsCollectionChanged;
            }

            curve.BuildLinesAndSymbols();
        }

        /// <summary>
        /// Move is not listed, so reordering points leaves the drawn symbols as they are; every
        /// other listed action rebuilds them.
        /// </summary>
        private void OnPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Reset:
                    BuildLinesAndSymbols();
                    break;
            }
        }

        private void OnTinDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var dataPoint = sender as TinnitusPoint;
            if (dataPoint != null)
            {
                // Property changes the point marks as non-UI are ignored to avoid needless
                // rebuilds.
                if (!dataPoint.IgnoreUiObservableProperty(args.PropertyName))
                    BuildLinesAndSymbols();                
            }
        }
        #endregion

        #region constructors & destructors

        /// <summary>
        /// Rounding and pixel snapping are turned off so symbols are not shifted to whole pixels,
        /// which matters for the 3-unit binaural split.
        /// </summary>
        public TinnitusCurve()
        {
            UseLayoutRounding = false;
            SnapsToDevicePixels = false;

            // If resolution fails, the field stays null and later curves try again.
            if(m_symbolManager == null)
                m_symbolManager = SeldavexServiceProvider.ResolveOrDefault<ISymbolManager>();

            if (m_symbolManager != null)
            {
                m_symbolManager.AddWeakPropertyChangeHandler(OnSymbolManagerPropertyChanged);
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Each symbol is removed from the canvas before the list is emptied, so m_tinSymbols never
        /// refers to symbols that are no longer drawn.
        /// </summary>
        private void ClearLinesAndSymbols()
        {
            foreach (var symbol in m_tinSymbols)
                Remove(symbol);

            m_tinSymbols.Clear();
        }

        /// <summary>
        /// Nothing is built until the curve has a Graph and Children; a later scale or property
        /// change triggers the build.
        /// </summary>
        private void BuildLinesAndSymbols()
        {
            if (Graph == null || Children == null)
                return;

            // Everything is cleared before the null or empty checks, so an empty collection leaves
            // the curve blank.
            ClearLinesAndSymbols();

            if (TinnitusPoints == null || !TinnitusPoints.Any())    
                return;

            foreach (var item in TinnitusPoints)
            {
                // Points without a pitch are skipped rather than failing the whole rebuild.
                if (item?.Pitch == null)
                {
                    continue;
                }

                // Example: left level 20 and right level 23 differ by 3, which is less than 5, so
                // offsetX is 3. The left symbol then moves +3 and the right symbol -3. A
                // difference of 5, or a view that is not binaural, gives 0.
                if (item.IsBinaural)
                {
                    // A binaural point with left and right levels less than 5 apart is split 3
                    // units apart when both ears are shown, so the two symbols do not cover each
                    // other.
                    double offsetX = Earside.IsBinaural()
                                     && item.Pitch.LeftLevel != null
                                     && item.Pitch.RightLevel != null
                                     && Math.Abs(item.Pitch.LeftLevel.Value - item.Pitch.RightLevel.Value) < 5 ? 3 : 0;

                    // left tinnitus symbol right
                    AddSymbol(item, Earside.Left, offsetX);
                    // right tinnitus symbol left
                    AddSymbol(item, Earside.Right, -offsetX);
                }
                else
                {
                    // left tinnitus symbol symetrical
                    AddSymbol(item);
                }
            }

            // Last item is always on top.
            foreach (var symbol in m_tinSymbols)
                Add(symbol);
        }

        /// <summary>
        /// The Includes check uses the earside argument as passed. For a non-binaural point this is
        /// the default None; CreateSymbol only replaces it with the point's own ear afterwards.
        /// </summary>
        private void AddSymbol(TinnitusPoint point, Earside earside = Earside.None, double offsetX = 0)
        {
            if (Earside.Includes(earside))
            {
                var symbol = CreateSymbol(point, earside, offsetX);
                if (symbol != null)
                    m_tinSymbols.Add(symbol);
            }
        }

        /// <summary>
        /// X is the point's frequency and Y a level from the pitch. ScreenOffsetX carries the
        /// binaural split worked out by the caller.
        /// </summary>
        private GraphContent CreateSymbol(TinnitusPoint point, Earside earside = Earside.None, double offsetX = 0)
        {
            if (earside == Earside.None)
                earside = point.Earside;

            // An ear with no level for this pitch gets no symbol; callers skip the null result.
            if (!point.Pitch.Level[earside.Index()].HasValue)
                return null;

            // The key combines the ear, the tinnitus symbol and threshold status. The UI is built
            // at ActualSymbolSize, so a change in graph scale or symbol size needs a new symbol.
            var triangleKey = SymbolKeyExtensions.Create(earside, SymbolKey.Tinnitus, status: AudStatus.Threshold);
            var symbolUI = m_symbolManager.GetSymbolUI(triangleKey, symbolSize: ActualSymbolSize);

            return new GraphContent()
            {
                Content = symbolUI,
                X = point.Frequency,
                Y = point.Pitch.Level[earside.SingleOrDefault(Earside.Left).Index()].Value,
                OrigoPosition = OPosition.Middle,
                ScreenOffsetX = offsetX
            };
        }

        /// <summary>
        /// Symbol size follows the graph scale, so a scale change must rebuild the symbols.
        /// </summary>
        private double ActualSymbolSize => SymbolSize * (Graph?.ScaleDownFactor ?? 1);

        /// <summary>
        /// A scale change alters ActualSymbolSize, so every symbol is rebuilt.
        /// </summary>
        protected override void OnGraphScaleChanged()
        {
            BuildLinesAndSymbols();
        }

        /// <summary>
        /// Only a new symbol set or BC line type rebuilds the symbols; other manager property
        /// changes are ignored.
        /// </summary>
        private void OnSymbolManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ISymbolManager.CurrentSymbolSet):
                case nameof(ISymbolManager.BcSymbolLineType):
                    BuildLinesAndSymbols();
                    break;
            }
        }
        #endregion

        #region private fields

        /// <summary>
        /// Holds the symbols that are on the canvas, in creation order; BuildLinesAndSymbols adds
        /// them in this order, which sets their stacking.
        /// </summary>
        private readonly List<GraphContent> m_tinSymbols = new List<GraphContent>();
        /// <summary>
        /// The manager is static, so it is resolved once and shared by every curve; each instance
        /// still registers its own weak handler so a curve can be collected.
        /// </summary>
        private static ISymbolManager m_symbolManager;
        #endregion
    }
}
