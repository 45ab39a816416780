/*
 * Supplies the axis ranges, grid lines, labels, cursor readout and status line for the graph of
 * one ear's sample stream. It subscribes to the SamplingCurveViewModel it is given and rebuilds
 * the min, max and RMS status text whenever that curve's points or curve type change. The Y range
 * follows Scale symmetrically around zero, and the X range follows SampleLength or SetTimeRange;
 * each change rebuilds the matching grid collections. The Y grid is laid out on a -100..100
 * normalized scale and mapped onto the current range.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Math;
using Seldavex.WpfGraph;


using Common.SuiteTools;
using Common.Data.Helpers.Calc;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Common;

#pragma warning disable 67

namespace Modules.RemModule.ViewModels.Sampling
{
  public class SamplingGraphViewModel : BaseGraphViewModel, IObservableActualSize
  {
    private readonly SamplingCurveViewModel m_curveViewModel;
    private readonly Earside m_earside;

    private readonly AsyncObservableCollection<double> m_xGridPoints=new AsyncObservableCollection<double>();
    private readonly AsyncObservableCollection<double> m_yGridPoints=new AsyncObservableCollection<double>();
    private readonly AsyncObservableCollection<double> m_xGridLabels=new AsyncObservableCollection<double>();
    private readonly AsyncObservableCollection<double> m_yGridLabels=new AsyncObservableCollection<double>();
    
    private string m_unitX="Time (ms)";
    private string m_unitY="Sample";
    private double m_scale=1;
      
    private double m_actualWidth;
    private double m_actualHeight;

    private readonly Brush m_frameBrush;

    private string m_statusInfoText;
    

    public SamplingGraphViewModel(Earside earside, SamplingCurveViewModel curveViewModel)
    {
      m_earside=earside;
      // The start range is 0..10 on X and -1..1 on Y, with no fixed X to Y ratio; the grids are
      // then built from these values.
      m_minX=0;
      m_maxX=10;
      m_minY=-1;
      m_maxY=1;
      m_xToYRatio=null;
      // The frame colour comes from the left or right ear's inactive brush resource, and any side
      // other than Left gets the right ear brush.
      m_frameBrush=SuiteProps.ResourceBrush(m_earside==Earside.Left ? "LeftEarInactiveBrush" : "RightEarInactiveBrush");

      UpdateXGrid();
      UpdateYGrid();

      m_curveViewModel = curveViewModel;
      // This subscription is how the status text stays in step with the curve.
      m_curveViewModel.PropertyChanged+=OnSamplingCurveViewModelPropertyChanged;

      ToggleCurveTypeCommand=new Command(ToggleCurveType);
    }

    #region SamplingCurveViewModel
    
    public SamplingCurveViewModel SamplingCurveViewModel => m_curveViewModel;

    #endregion

    #region Scale

    public double Scale
    {
      get => m_scale;
      set
      {
        // Calculate relative ranges
        if (SetProperty(value, ref m_scale))
        {
          // The Y range is symmetric around zero: a Scale of 0.25 gives -0.25..0.25, and the Y
          // grid is rebuilt to match.
          MinY=-m_scale;
          MaxY=m_scale;

          UpdateYGrid();
        }
      }
    }

    public double SampleLength
    {
      get => MaxX;
      set
      {
        // An unchanged length returns early, which skips an X grid rebuild.
        if (MaxX==value)
          return;
        MaxX=value;
        UpdateXGrid();
      }
    }
    #endregion

    #region Grid

    private void UpdateXGrid()
    {
      // Update X grid points: From 0 to length
      m_xGridPoints.SuppressNotifications(true, true);
      m_xGridPoints.Clear();
      for (int i=(int)(m_minX+0.5); i<(int)(m_maxX+.5); i++)
        m_xGridPoints.Add(i);
      m_xGridPoints.SuppressNotifications(false, true);

      m_xGridLabels.SuppressNotifications(true, true);
      m_xGridLabels.Clear();
      // At most about 20 labels are kept: 100 grid points give a decimation of 5 and labels 0, 5,
      // ..., 95, while 10 points give a decimation of 1 and a label on each line.
      int decimation=Math.Max(1, m_xGridPoints.Count/20);
      for (int i=0; i<m_xGridPoints.Count; i+=decimation)
        m_xGridLabels.Add((int)m_xGridPoints[i]);
      m_xGridLabels.SuppressNotifications(false, true);
    }

    private void UpdateYGrid()
    {
      // Normalized grid points
      m_yGridPoints.SuppressNotifications(true, true);
      m_yGridPoints.Clear();
      // Nineteen lines, at 0, 10, ..., 90 and -10, ..., -90 on the -100..100 scale, are each
      // passed through Normalizer.DeNormalize with the current Y range.
      for (int i=   00; i< 100; i+=10)
        m_yGridPoints.Add(Normalizer.DeNormalize(i, m_minY, m_maxY, -100, 100));
      for (int i=  -10; i>-100; i-=10)
        m_yGridPoints.Add(Normalizer.DeNormalize(i, m_minY, m_maxY, -100, 100));
      m_yGridPoints.SuppressNotifications(false, true);

      // Normalized grid labels
      m_yGridLabels.SuppressNotifications(true, true);
      m_yGridLabels.Clear();
      // Only the zero line is labelled.
      m_yGridLabels.Add(0);
      m_yGridLabels.SuppressNotifications(false, true);
    }

    public Earside Earside => m_earside;

    public Brush FrameBrush => m_frameBrush;

    public IObservableCollection<double> XGridPoints => m_xGridPoints;

    public IObservableCollection<double> XGridLabels => m_xGridLabels;

    public IObservableCollection<double> YGridPoints => m_yGridPoints;

    public IObservableCollection<double> YGridLabels => m_yGridLabels;

    #endregion

    #region Properties

    public void SetTimeRange(double minTime, double maxTime)
    {
      MinX=minTime;
      MaxX=maxTime;

      UpdateXGrid();
    }

    public void SetSamplingRange(double minSample, double maxSample)
    {
      MinY=minSample;
      MaxY=maxSample;

      UpdateYGrid();
    }

    public string UnitX
    {
      get => m_unitX;
      set => SetProperty(value, ref m_unitX);
    }

    public string UnitY
    {
      get => m_unitY;
      set => SetProperty(value, ref m_unitY);
    }
    #endregion

    #region Events

    public double ActualHeight
    {
      get => m_actualHeight;
      set => SetProperty(value, ref m_actualHeight);
    }

    public double ActualWidth
    {
      get => m_actualWidth;
      set => SetProperty(value, ref m_actualWidth);
    }
    #endregion

    #region Mouse Logic

    protected void SetCursorPosition(double x, double y)
    {
      // Both notifications are raised only when the point actually moves, so the readout text is
      // rebuilt only when it can change.
      if (m_cursorPosition.X==x && m_cursorPosition.Y==y)
        return;
      m_cursorPosition.X=x;
      m_cursorPosition.Y=y;

      OnPropertyChanged("CursorPosition");
      OnPropertyChanged("CursorInfoText");
    }

    protected override void UpdateCursorPosition()
    {
      SetCursorPosition(m_mousePosition.X, m_mousePosition.Y);
    }

    public override string CursorInfoText
    {
      get
      {
        // Amplitude, dBFS
        return $"{CursorPosition.X:F1}\u2009ms : {CursorPosition.Y:F3} : {Calc.Amp2Db(Math.Abs(CursorPosition.Y)):F1}\u2009dB";
      }
    }

    public string StatusInfoText
    {
      get => m_statusInfoText;
      protected set => SetProperty(value, ref m_statusInfoText);
    }

    private void UpdateStatusInfo()
    {
      // With no points, GetMinMaxRms returns false and the status line is emptied.
      if (m_curveViewModel.GetMinMaxRms(out double min, out double max, out double rms))
        StatusInfoText = $"Min: {Calc.Amp2Db(Math.Abs(min)):F1}\u2009dB, Max: {Calc.Amp2Db(max):F1}\u2009dB, RMS: {Calc.Amp2Db(rms):F2}";
      else
        StatusInfoText = string.Empty;
    }
    #endregion

    #region Sampling Curve Handling

    private void ToggleCurveType()
    {
      if (m_curveViewModel is not null)
        m_curveViewModel.CurveType = m_curveViewModel.CurveType == SamplingCurveType.Probe ? SamplingCurveType.Reference : SamplingCurveType.Probe;
    }

    private void OnSamplingCurveViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        // Update() on the curve also raises a Points change, so arrays that were changed in place
        // refresh the status as well.
        case "CurveType":
        case "Points": 
          UpdateStatusInfo(); 
          break;
      }
    }

    #endregion

    #region Commands

    public ICommand ToggleCurveTypeCommand { get; }

    #endregion
  }
}
