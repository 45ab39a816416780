/*
 * Drives a dialog for editing speech recognition curves, where the selected ear side and
 * transducer pick which curve is being edited. The constructor wraps the shared curve collection
 * in a converting collection that builds one editor view model per curve. Adding, deleting and
 * copying curves all go through the data set, and each one refreshes the add command. That command
 * is enabled only while no curve exists for the current selection. Showing the dialog installs a
 * keyboard override that closes it on Escape, and hiding it removes that override.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Aud.SpeechRecognition;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Common.Icons;
using Common.ElvaNia.Module.ViewModels.Aud.Speech;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Seldavex.MvvmTools.Services.Interfaces;
using Modules.AudModule.Views.SpeechRecognition;
using Seldavex.MvvmTools.Collections;

namespace Modules.AudModule.ViewModels.SpeechRecognition
{
  internal class SpeechRecognitionDataEditorViewModel : BaseDialogViewModel
  {
    /// <summary>
    /// Mirrors m_curves, and the constructor's lambda builds one editor view model from each curve.
    /// </summary>
    private readonly ConverterObservableCollection<SpeechRecognitionCurveViewModel, SpeechRecognitionDataCurveEditorViewModel> m_curveEditorViewModels;

    private readonly IObservableCollection<SpeechRecognitionCurveViewModel> m_curves;

    /// <summary>
    /// Right is the ear side selected when the dialog first opens.
    /// </summary>
    private Earside m_selectedEarside = Earside.Right;

    private readonly List<Earside> m_earsides = new List<Earside> {Earside.Left, Earside.Right};

    private readonly ITransducerManager m_transducerManager;

    private ITransducer m_selectedTransducer;

    private readonly SpeechRecognitionDataSet m_speechRecognitionDataSet;


    public SpeechRecognitionDataEditorViewModel( IObservableCollection<SpeechRecognitionCurveViewModel> curves,
      SpeechRecognitionDataSet speechRecognitionDataSet )
    {
      m_curves = curves;
      m_transducerManager = SeldavexServiceProvider.Resolve<IAudCore>().TransducerManager;

      m_speechRecognitionDataSet = speechRecognitionDataSet;

      m_curveEditorViewModels =
        new ConverterObservableCollection<SpeechRecognitionCurveViewModel, SpeechRecognitionDataCurveEditorViewModel>(
          curves, curve => new SpeechRecognitionDataCurveEditorViewModel( curve ) );

      // Defaults to the first known transducer, or null if the manager lists none.
      m_selectedTransducer = m_transducerManager.Transducers.FirstOrDefault();

      AddCurveCommand = new ManualCommand( AddCurve, OnCanExecute );
      DeleteCurveCommand = new GenericManualCommand<SpeechRecognitionCurveData>( DeleteCurve );
      CopyToOppositeEarCommand = new GenericManualCommand<SpeechRecognitionCurveData>( CopyCurve );

      m_title = Resources.DataEditor;
      m_icon = new EditIcon();
    }


    private void CopyCurve( SpeechRecognitionCurveData curveData )
    {
      // The override question text is passed along for the copy to use. The add command is
      // refreshed because the copy can change which ear side and transducer pairs already have a
      // curve.
      SpeechCurveCopy.CopyToOppositeEar( m_speechRecognitionDataSet, curveData, Resources.OverrideQuestion );
      AddCurveCommand.Update();
    }


    private void DeleteCurve( SpeechRecognitionCurveData curveData )
    {
      m_speechRecognitionDataSet.Remove( curveData );
      AddCurveCommand.Update();
    }


    private bool OnCanExecute()
    {
      // True only when no curve matches both the selected transducer and ear side. A curve whose
      // TransducerData is null has a null transducer here, so it blocks adding only while the
      // selected transducer is also null.
      return !m_curves.Any( n => n.SpeechRecognitionCurveData.TransducerData?.Transducer == m_selectedTransducer &&
                                 n.SpeechRecognitionCurveData.Earside == m_selectedEarside );
    }


    private void AddCurve()
    {
      // The new curve takes the current ear side and transducer and gets the MCL threshold type.
      // Once it is added, Update disables the command, because that pair now has a curve.
      var audiogram = m_speechRecognitionDataSet.CreateCurve();
      audiogram.Earside = m_selectedEarside;
      audiogram.TransducerData = new Common.Data.Aud.Common.TransducerData( m_selectedTransducer, m_selectedEarside );
      audiogram.ThresholdType = ThresholdType.MCL;
      m_speechRecognitionDataSet.Add( audiogram );
      AddCurveCommand.Update();
    }


    public override bool IsShown
    {
      get => base.IsShown;
      set
      {
        // Raised on every assignment, so any binding to the selected editor re-reads it each time
        // the dialog is shown or hidden.
        OnPropertyChanged( "SelectedCurveEditorViewModel" );
        base.IsShown = value;

        var keyboardOverrider = SuiteProps.Resolve<IModuleController>().KeyboardOverrider;
        if ( keyboardOverrider != null )
        {
          if ( IsShown )
          {
            // While shown, key up is never handled. Key down acts only on the first press of
            // Escape, and key repeats are ignored.
            keyboardOverrider.OverrideKeyUp = key => false;
            keyboardOverrider.OverrideKeyDown = ( key, repeat ) =>
            {
              if ( !repeat )
              {
                if ( key.Key == Key.Escape )
                  IsShown = false;
              }

              return false;
            };
            keyboardOverrider.Stop = true;
            keyboardOverrider.PreviewMode = false;
          }
          else
          {
            // On hiding, both handlers are removed and Stop and PreviewMode go back to false and
            // true.
            keyboardOverrider.OverrideKeyDown = null;
            keyboardOverrider.OverrideKeyUp = null;
            keyboardOverrider.Stop = false;
            keyboardOverrider.PreviewMode = true;
          }
        }

        m_view = null;
      }
    }


    public IObservableCollection<SpeechRecognitionDataCurveEditorViewModel> CurveEditorViewModels =>
      m_curveEditorViewModels;


    /// <summary>
    /// Recomputed on every read and null when no curve matches the selected ear side and
    /// transducer. The two selection setters raise change notification for it.
    /// </summary>
    public SpeechRecognitionDataCurveEditorViewModel SelectedCurveEditorViewModel =>
      m_curveEditorViewModels.FirstOrDefault( n => n.SpeechRecognitionDataCurve.Earside == SelectedEarside &&
                                                   n.SpeechRecognitionDataCurve.TransducerData?.Transducer == SelectedTransducer );


    public Earside SelectedEarside
    {
      get => m_selectedEarside;
      set
      {
        // Assigning the current value returns early, so no command refresh or notification
        // happens.
        if ( value == m_selectedEarside )
          return;
        m_selectedEarside = value;
        AddCurveCommand.Update();
        OnPropertyChanged( "SelectedEarside" );
        OnPropertyChanged( "SelectedCurveEditorViewModel" );
      }
    }

    public ITransducer SelectedTransducer
    {
      get => m_selectedTransducer;
      set
      {
        // Same early return as the ear side setter. A change refreshes the add command and the
        // selected editor.
        if ( value == m_selectedTransducer )
          return;
        m_selectedTransducer = value;
        AddCurveCommand.Update();
        OnPropertyChanged( "SelectedTransducer" );
        OnPropertyChanged( "SelectedCurveEditorViewModel" );
      }
    }


    public List<Earside> Earsides => m_earsides;


    public ITransducerManager TransducerManager => m_transducerManager;
    public ManualCommand AddCurveCommand { get; }
    public GenericManualCommand<SpeechRecognitionCurveData> DeleteCurveCommand { get; }
    public GenericManualCommand<SpeechRecognitionCurveData> CopyToOppositeEarCommand { get; }


    protected override System.Windows.FrameworkElement GenerateView()
    {
      return new SpeechRecognitionDataEditorView( this );
    }
  }
}
