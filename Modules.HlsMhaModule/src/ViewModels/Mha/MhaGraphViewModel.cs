/*
 * Supplies the gain graph's axes, its two displayed gain curves and the click commands that turn a
 * graph position into a store or delete request. The owner passes in store and delete callbacks.
 * StoreCommand and DeleteCommand receive the Graph, read its last mouse position and the ear of
 * the enclosing MhaGainGraph, and forward both to those callbacks. The left and right curves live
 * in a two-slot array, slot 0 left and slot 1 right, and replacing either raises change
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.WpfGraph;
using Modules.HlsMhaModule.Views.Mha;

namespace Modules.HlsMhaModule.ViewModels.Mha
{
  internal class MhaGraphViewModel : PropertyChangeHelper
  {
    /// <summary>
    /// Starts as the cast of -1 rather than the enum default, so the first assignment of the
    /// default member still counts as a change and notifies.
    /// </summary>
    private Earside m_currentEarside = unchecked((Earside) (-1));
    private static readonly int[] m_frequencies = new int[9]
    {
      250,
      500,
      750,
      1000,
      1500,
      2000,
      3000,
      4000,
      6000
    };
    private readonly int m_minY = -20;
    private readonly int m_maxY = 70;
    private readonly int[] m_frequenciesToPrint = AudConstants.Frequencies;
    private readonly List<int> m_levels = new List<int>();
    private readonly List<int> m_levelsToPrint = new List<int>();
    private readonly MhaGainCurveViewModel[] m_gainCurveViewModel = new MhaGainCurveViewModel[2];
    private readonly Action<Point, Earside> m_storeAction;
    private readonly Action<Point, Earside> m_deleteAction;

    public MhaGraphViewModel(
      Action<Point, Earside> storeAction,
      Action<Point, Earside> deleteAction)
    {
      m_storeAction = storeAction;
      m_deleteAction = deleteAction;
      // Grid levels run from -15 to 65 in steps of 5 (17 values), and printed labels run from -20
      // to 60 in steps of 10 (9 values). Both loops stop below m_maxY, so 70 itself gets neither a
      // line nor a label.
      for (int index = m_minY + 5; index < m_maxY; index += 5)
        m_levels.Add(index);
      for (int index = m_minY; index < m_maxY; index += 10)
        m_levelsToPrint.Add(index);
    }

    private void Store(Graph graph)
    {
      // The graph's parent must be an MhaGainGraph, and its ear is read before the callback check.
      // A missing callback makes the click do nothing.
      Earside staticEarside = (graph.Parent as MhaGainGraph).StaticEarside;
      Action<Point, Earside> storeAction = m_storeAction;
      if (storeAction == null)
        return;
      Point lastMousePosition = graph.LastMousePosition;
      storeAction(lastMousePosition, staticEarside);
    }

    private void Delete(Graph graph)
    {
      Earside staticEarside = (graph.Parent as MhaGainGraph).StaticEarside;
      Action<Point, Earside> deleteAction = m_deleteAction;
      if (deleteAction == null)
        return;
      Point lastMousePosition = graph.LastMousePosition;
      deleteAction(lastMousePosition, staticEarside);
    }

    public Earside CurrentEarside
    {
      get => m_currentEarside;
      set => SetProperty(value, ref m_currentEarside);
    }

    public global::Common.Config.TestSettings.Aud.AudSettings AudSettings => global::Common.SuiteTools.SuiteProps.GetSetting<global::Common.Config.TestSettings.Aud.AudSettings>();

    public IList<int> Frequencies => m_frequencies;

    public IList<int> Levels => m_levels;

    public double MinY => m_minY;

    public double MaxY => m_maxY;

    public MhaGainCurveViewModel LeftGainCurveViewModel
    {
      get => m_gainCurveViewModel[0];
      set => SetProperty(value, ref m_gainCurveViewModel[0]);
    }

    public MhaGainCurveViewModel RightGainCurveViewModel
    {
      get => m_gainCurveViewModel[1];
      set => SetProperty(value, ref m_gainCurveViewModel[1]);
    }

    public IList<int> FrequenciesToPrint => m_frequenciesToPrint;

    public IList<int> LevelsToPrint => m_levelsToPrint;

    public ICommand StoreCommand => new GenericManualCommand<Graph>(new Action<Graph>(Store));

    public ICommand DeleteCommand => new GenericManualCommand<Graph>(new Action<Graph>(Delete));
  }
}
