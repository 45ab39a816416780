/*
 * Backs the print template editor window: it loads or creates a template's pages, offers a palette
 * of print elements grouped for the tool list, and keeps zoom, margin, paper type and hit testing
 * in step with the view. The constructor wires the template before adding or loading pages, so
 * page and cell collection events reach this class from the start. Sessions, client and user are
 * pushed into every cell's element, and new cells pick them up as they arrive. A static registry
 * gathers element types from shown modules and creates them next to the built-in ones. Closing
 * prompts to save when the template or any session has changes.
 */
#region Using Directives

using Common.Print.Data;
using Common.Print.Data.Events;
using Common.Print.Model;
using Common.Print.ViewModels.Standard;
using Common.Print.ViewModels.Structure;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using interfaces = Common.Interfaces;
using Help;
using interfacesAccess = Common.Interfaces.Access;
using interfacescommon = Common.Interfaces.Core.Common;
using interfacedata = Common.Interfaces.Data;
using interfacesEnums = Common.Interfaces.Enums;
using interfacesSetup = Common.Interfaces.Setup;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using Common.Print.ViewModels.Impedance;
using Common.Print.ViewModels.Imp;
using Common.Print.ViewModels.Aud.Audiometry;
using Common.Print.ViewModels.Aud.Ablb;
using Common.Print.ViewModels.Aud.Speech;
using Common.Print.ViewModels.Aud.Stenger;
using Common.Print.ViewModels.Aud.Tinnitus;
using Common.Print.ViewModels.Rem;
using Common.Print.ViewModels.Hit;
using Common.Print.ViewModels.Vo;
using Common.Print.ViewModels.VROA;
using Common.Config.Suite;
using Common.SuiteTools;
using Common.Print.Views;
using Common.Print.ViewModels.Aud.ACT;
using Common.Print.ViewModels.Aud.QuickSin;
using Common.Print.ViewModels.Aud.Sisi;

#endregion

namespace Common.Print.ViewModels
{
  // Inside the namespace, so Localization names the properties namespace, not Common.Localization.
  using Localization = Common.Localization.Properties;

  public class PrintEditorViewModel : SimpleBaseViewModel, IWindowViewModel
  {
    #region Static Fields

    /// <summary>
    /// Shared by every editor instance and never cleared, so element types registered while
    /// building one editor are offered again by later editors.
    /// </summary>
    private static readonly List<Type> m_externalElements = new List<Type>();
    /// <summary>
    /// Holds the most recently constructed editor and is set back to null in Dispose, so Current is
    /// null once that editor has been disposed.
    /// </summary>
    private static PrintEditorViewModel s_currentEditor;

    #endregion

    #region Fields

    private readonly interfaces.ModuleInterface.IModuleController m_moduleController;
    private bool m_isPrinting;
    private bool m_isSettingsOpen;
    private interfacesAccess.IUser m_user;
    private interfacedata.IClient m_client;

    private PrintPageLayoutVM m_selectedPage;
    private PrintTemplateVM m_currentTemplate;

    private int m_hoverValue;
    private Thickness m_pageMargin = PageData.DefaultPageMargin;
    /// <summary>
    /// Zoom is kept as a fraction: 0.75 is shown as "75%" by ZoomValueDisplay.
    /// </summary>
    private double m_pageZoom = 0.75;
    private readonly List<PrintElementViewModel> m_printElements = new List<PrintElementViewModel>();
    /// <summary>
    /// Wraps m_printElements so the tool list can show the elements grouped by their localized
    /// group id.
    /// </summary>
    private readonly CollectionViewSource m_viewSource = new CollectionViewSource();

    private IList<interfacedata.ISession> m_sessions = new ObservableCollection<interfacedata.ISession>();

    #endregion

    #region Constructors

    /// <summary>
    /// Every other constructor chains here, so any new editor becomes the one returned by Current.
    /// </summary>
    public PrintEditorViewModel()
    {
      s_currentEditor = this;
    }

    public static PrintEditorViewModel Current
    {
      get
      {
        return s_currentEditor;
      }
    }

    public PrintEditorViewModel(PrintTemplateVM template)
    : this(null,
      template)
    {
    }

    /// <summary>
    /// The order below matters: CurrentTemplate is set first because AddPage and LoadPage fall back
    /// to it, and its setter subscribes to page changes so that the page added for a new template
    /// becomes SelectedPage. HasUnsavedData is reset only at the end, because AddPage marks the
    /// template as changed even though the user has edited nothing.
    /// </summary>
    public PrintEditorViewModel(
    interfaces.ModuleInterface.IModuleController moduleController,
    PrintTemplateVM template)
    : this()
    {
      m_moduleController = moduleController;

      AddPagesCommand = new Command(p => AddPage()); // Must delegate the action to be mapped as the action argument needs to be explicitly specified to resolve ambiguous calls

      DeletePageCommand = new Command(DeleteLayout);
      HelpCommand = new Command(() =>
      {
        HelpManager.ShowHelp("Print.Editor");
      });

      // Zoom and margin start from the persisted editor settings, and the margin falls back to the
      // page default when none is stored.
      m_pageZoom = PrintSettings.EditorWindowZoom;
      m_pageMargin = PrintSettings.EditorPageMargin ?? PageData.DefaultPageMargin;

      CurrentTemplate = template;

      // Check whether this is a new or an existing template
      if (template.Pages.Count == 0)
      {
        AddPage();
      }
      else
      {
        LoadPage();
      }

      template.Initialize(PrintSettings);
      PopulatePrintElements();
      template.HasUnsavedData = false;

      m_viewSource.Source = m_printElements;
      m_viewSource.GroupDescriptions.Add(new PropertyGroupDescription { PropertyName = nameof(PrintElementViewModel.LocalizedGroupId) });
    }

    #endregion

    #region Events

    public event EventHandler<SliderValueEventArgs> ZoomSliderChange; // (ViewModel bound to VIEW)

    public Command SaveCommand { get; private set; }
    public Command SaveAsCommand { get; private set; }
    public Command PreviewCommand { get; set; }
    public Command PrintCommand { get; set; }
    public Command AddPagesCommand { get; }
    public Command DeletePageCommand { get; }
    public Command PageOrientationCommand { get; set; }

    public Command HelpCommand { get; }

    #endregion

    #region Properties

    /// <summary>
    /// True for zero or one page.
    /// </summary>
    public bool IsSinglePage => m_currentTemplate.Pages.Count <= 1;

    /// <summary>
    /// When printing ends, the PageZoom notification is raised again, which through
    /// OnPropertyChanged fires ZoomSliderChange with the stored zoom.
    /// </summary>
    public bool IsPrinting
    {
      get => m_isPrinting;
      set
      {
        SetProperty(value, ref m_isPrinting);

        // restore the PageZoom when IsPrinting = false
        if (!m_isPrinting)
        {
          OnPropertyChanged(nameof(PageZoom));
        }
      }
    }

    public List<PrintElementViewModel> PrintElements => m_printElements;

    public ICollectionView PrintElementTools => m_viewSource.View;

    /// <summary>
    /// A changed margin is applied to the current template and stored in the print settings, so the
    /// next editor opens with it. An equal value changes nothing.
    /// </summary>
    public Thickness PageMargin
    {
      get => m_pageMargin;
      set
      {
        if (SetProperty(value, ref m_pageMargin))
        {
          if (CurrentTemplate != null)
          {
            CurrentTemplate.SetPageMargin(m_pageMargin);
          }

          SuiteProps.GetSetting<PrintSettings>().EditorPageMargin = value;
        }
      }
    }

    /// <summary>
    /// Every assignment refreshes the text display and writes the value to the print settings, even
    /// when it equals the current zoom.
    /// </summary>
    public double PageZoom
    {
      get => m_pageZoom;
      set
      {
        SetProperty(value, ref m_pageZoom);
        OnPropertyChanged(nameof(ZoomValueDisplay)); // updates Zoom UI display

        SuiteProps.GetSetting<PrintSettings>().EditorWindowZoom = value;
      }
    }

    public bool IsSettingsOpen
    {
      get => m_isSettingsOpen;
      set
      {
        SetProperty(value, ref m_isSettingsOpen);
      }
    }

    public string ZoomValueDisplay
    {
      get => $"{m_pageZoom:0%}";
      set
      {
        value = value.Replace("%", string.Empty).Trim();
        if (double.TryParse(value, out double newValue))
        {
          if (newValue >= 25 && newValue <= 200)
          {
            // The zoom is stored as a fraction and entered in percent, e.g. "150 %" becomes 1.5.
            // Values outside 25 to 200 or unparsable text are ignored. The value goes through the
            // PageZoom setter, which notifies both properties and persists the zoom.
            PageZoom = newValue / 100;
          }
        }
      }
    }

    /// <summary>
    /// Reads like "&lt;abbreviation&gt; 2 /3" for the second of three pages, or empty when no page
    /// is selected.
    /// </summary>
    public string CurrentPageNumberDisplay
    {
      get
      {
        if (SelectedPage == null)
        {
          return string.Empty;
        }
        else
        {
          return $"{Localization.PrintModuleResources.PrintEditorPageCountAbbreviation} {SelectedPage.PageNumber} /{CurrentTemplate.Pages.Count}";
        }
      }
    }

    public IEnumerable<string> AvailablePaperNames
    {
      get => PaperSizeManager.FilteredPaperSizes.Select(s => s.Name);
    }

    /// <summary>
    /// Setting an unchanged name returns early; a new name is written to the template's page data
    /// and also becomes the default paper type in the print settings.
    /// </summary>
    public string SelectedPaperName
    {
      get => CurrentTemplate.PageData.PageType;
      set
      {
        if (Equals(CurrentTemplate.PageData.PageType, value))
        {
          return;
        }

        CurrentTemplate.PageData.PageType = value;
        OnPropertyChanged();

        SuiteProps.GetSetting<PrintSettings>().DefaultPaperType = value;
      }
    }

    /// <summary>
    /// For a new non-null template, every existing cell gets the current Sessions, and the save,
    /// save-as and orientation commands are rebuilt to act on this template. Page collection
    /// changes are then routed to OnPagesCollectionChanged, and PageMargin is announced again so
    /// bindings read the new template.
    /// </summary>
    public PrintTemplateVM CurrentTemplate
    {
      get => m_currentTemplate;
      set
      {
        if (SetProperty(value, ref m_currentTemplate))
        {
          if (m_currentTemplate != null)
          {
            foreach (PrintPageLayoutVM page in CurrentTemplate.Pages)
            {
              foreach (PrintCellVM cell in page.Cells)
              {
                cell.PrintElementVM.Sessions = Sessions;
              }
            }

            SaveCommand = new Command(() => SaveTemplate(true));
            SaveAsCommand = new Command(() => SaveTemplate(false, true));
            PageOrientationCommand = new Command(CurrentTemplate.ChangePageOrientation);

            CurrentTemplate.Pages.CollectionChanged += OnPagesCollectionChanged;

            OnPropertyChanged(nameof(PageMargin));
          }
        }
      }
    }

    public PrintPageLayoutVM SelectedPage
    {
      get => m_selectedPage;
      set
      {
        SetProperty(value, ref m_selectedPage);
        OnPropertyChanged(nameof(CurrentPageNumberDisplay));
      }
    }

    public int HoverValue
    {
      get => m_hoverValue;
      set => SetProperty(value, ref m_hoverValue);
    }

    public interfacesSetup.ISettingsManager SettingsManager => SuiteProps.SettingsManager;

    public PrintSettings PrintSettings => SuiteProps.GetSetting<PrintSettings>();

    /// <summary>
    /// The sessions to print information from for those print elements
    /// which deal with specific module data such as those related
    /// to Audiometry, Impedance, VoiceObserver, Hit, VROA, REM or LSM.
    /// </summary>
    public IList<interfacedata.ISession> Sessions
    {
      get => m_sessions;
      set
      {
        // Unlike Client and User, an equal list is not skipped, so it is pushed to the cells and
        // announced again.
        m_sessions = value;

        // There is no active template to set the session data to
        if (CurrentTemplate == null)
        {
        }
        else
        {
          // Update each print element's m_sessions so that it has a reference
          // to the current session list for printing session data.
          CurrentTemplate.Pages.ForEach(
            x => x.Cells.ForEach(
              y => y.PrintElementVM.Sessions = value));
        }

        OnPropertyChanged();
      }
    }

    public interfacedata.IClient Client
    {
      get => m_client;
      set
      {
        if (Equals(value, m_client))
        {
          return;
        }

        m_client = value;

        // There is no active template to set the client data to
        if (CurrentTemplate == null)
        {
        }
        else
        {
          // Update each print element's m_client so that it has a reference
          // to the client for printing client data.
          CurrentTemplate.Pages.ForEach(
            x => x.Cells.ForEach(
              y => y.PrintElementVM.Client = value));
        }

        OnPropertyChanged();
      }
    }

    public interfacesAccess.IUser User
    {
      get => m_user;
      set
      {
        if (Equals(value, m_user))
        {
          return;
        }

        m_user = value;

        // There is no active template to set the user data to
        if (CurrentTemplate == null)
        {
        }
        else
        {
          // Update each print element's m_user so that it has a reference
          // to the audiologist for printing session data.
          CurrentTemplate.Pages.ForEach(
            x => x.Cells.ForEach(
              y => y.PrintElementVM.User = value));
        }

        OnPropertyChanged();
      }
    }

    #endregion

    #region IWindowViewModel Implementation

    /// <summary>
    /// The window type that hosts this view model.
    /// </summary>
    public Type WindowsType => typeof(PrintEditorWindow);

    /// <summary>
    /// Processes the result from OnClosing override Event in window.
    /// </summary>
    /// <returns>False to stop OnClosing Event from being handled, 
    /// True otherwise</returns>
    public bool OnClosing()
    {
      // A null Sessions list counts as having no modified session. With nothing unsaved the window
      // closes without a prompt.
      if (!CurrentTemplate.HasUnsavedData && Sessions?.Any(n => n.IsModified) != true)
      {
        return false;
      }

      // Yes saves and closes, No closes without saving, and Cancel (null) keeps the window open.
      bool? result = SuiteProps.QuestionExMessageBox(Localization.Resources.Save_Data_Unsaved_Question, null, MessageBoxButton.YesNoCancel);

      // Cancel was clicked
      if (result == null)
      {
        // Cancel this closing event, remain on page/window
        return true;
      }

      // Yes was clicked
      if (result.Value)
      {
        SaveTemplate();
      }

      return false;
    }

    #endregion

    #region Methods

    /// <summary>
    /// The Save command passes force as true and the closing prompt passes false. asNew saves
    /// through SaveNew instead. The header settings are saved in every case.
    /// </summary>
    private void SaveTemplate(bool force = false, bool asNew = false)
    {
      if (asNew)
      {
        CurrentTemplate.SaveNew();
      }
      else
      {
        CurrentTemplate.Save(force);
      }
      PrintHeaderSettings.Save();
    }

    // Handles the managing of all events within the Editor Window -------------
    public override void Dispose()
    {
      if (m_currentTemplate != null)
      {
        m_currentTemplate.Pages.CollectionChanged -= OnPagesCollectionChanged;
        foreach (PrintPageLayoutVM page in m_currentTemplate.Pages)
        {
          page.CellPageChanged -= OnLayoutViewModelCellPageChanged;
          page.PageContentSizeChanged -= OnPageContentSizeChanged;
          page.Cells.CollectionChanged -= OnCellsCollectionChanged;

          page.Dispose();
        }
        m_currentTemplate.Dispose();
        m_currentTemplate = null;
      }

      s_currentEditor = null;

      base.Dispose();
    }

    /// <summary>
    /// A PageZoom notification is passed on to the view through ZoomSliderChange. IsPrinting is
    /// copied to every page and cell, and IsSettingsOpen turns hit testing off on every page and
    /// cell while the settings panel is open and back on when it closes. The base notification is
    /// raised for every property name.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      if (propertyName == nameof(PageZoom)) // ViewModel changed by slider (zoom)
      {
        ZoomSliderChange?.Invoke(this, new SliderValueEventArgs { NewSliderValue = PageZoom });
      }
      else if (propertyName == nameof(IsPrinting))
      {
        // Pass the printing state on to every page and cell of the template
        foreach (PrintPageLayoutVM page in CurrentTemplate.Pages)
        {
          page.IsPrinting = m_isPrinting;

          foreach (PrintCellVM cell in page.Cells)
          {
            cell.IsPrinting = m_isPrinting;
          }
        }
      }

      if (propertyName == nameof(IsSettingsOpen))
      {
        if (!IsSettingsOpen)
        {
          foreach (PrintPageLayoutVM page in CurrentTemplate.Pages)
          {
            page.IsHitTestVisible = true;
            foreach (PrintCellVM cell in page.Cells)
            {
              cell.IsHitTestVisible = true;
            }
          }
        }
        else
        {
          foreach (PrintPageLayoutVM page in CurrentTemplate.Pages)
          {
            page.IsHitTestVisible = false;
            foreach (PrintCellVM cell in page.Cells)
            {
              cell.IsHitTestVisible = false;
            }
          }
        }
      }

      base.OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// With no module controller, every element is available. A module that is not shown still
    /// counts when Sessions holds a session for that module with at least one entry. A feature is
    /// checked only when it is given and the module's device exposes a feature control; a denied
    /// feature then hides the element unless the control also allows it.
    /// </summary>
    private bool IsElementAvailable(interfacesEnums.ModuleId moduleId, object feature = null)
    {
      if (m_moduleController == null)
      {
        return true;
      }

      // check if module is shown (and loaded)
      if (!m_moduleController.ShownModules.Any(m => m.ModuleId == moduleId))
      {
        // module is not shown, check if print managed session data has been provided by other means (e.g. view model of browse window)
        if (Sessions?.FirstOrDefault(s => s.ModuleId == moduleId)?.Any() != true)
        {
          // module is not shown and no session data available
          return false;
        }
      }

      if (feature != null)
      {
        interfacescommon.IFeatureControl featureControl = m_moduleController.GetHardware(moduleId)?.Device?.GetInterface<interfacescommon.IFeatureControl>();
        if (featureControl != null)
        {
          // When a feature control is available, it may be used to suppress elements from print if a feature was not licensed
          return !featureControl.IsDenied(feature) || featureControl.IsAllowed(feature);
        }
      }

      // no feature control, so without further checks, the module is available in print
      return true;
    }

    /// <summary>
    /// Types that do not derive from PrintElementViewModel, and types already in the list, are
    /// ignored.
    /// </summary>
    public static void RegisterExternalElement(Type elementType)
    {
      if (!typeof(PrintElementViewModel).IsAssignableFrom(elementType))
      {
        return;
      }

      if (!m_externalElements.Any(t => Equals(t, elementType)))
      {
        m_externalElements.Add(elementType);
      }
    }

    /// <summary>
    /// Text, image, header and journal elements are always added. Module elements are added only
    /// when IsElementAvailable allows them, and some are nested: speech needs the speech feature,
    /// and ACT and QuickSIN also need their own test ids. The REM table is added when either REM or
    /// LSM is available. Element types from available shown modules are then registered, and every
    /// registered type is created.
    /// </summary>
    private void PopulatePrintElements()
    {
      // Populate our list of print elements
      // View Model Definitions
      m_printElements.Add(new PrintLogoTextElementViewModel());
      m_printElements.Add(new PrintHeaderImageElementViewModel());
      m_printElements.Add(new PrintHeaderTextElementViewModel());
      m_printElements.Add(new PrintHeaderClientElementViewModel());
      m_printElements.Add(new PrintImageElementViewModel());
      m_printElements.Add(new PrintTextElementViewModel());
      m_printElements.Add(new PrintJournalElementViewModel());

      // Everything from the audiogram through tinnitus depends on the audiometry module.
      if (IsElementAvailable(interfacesEnums.ModuleId.Aud))
      {
        // Audiometry
        m_printElements.Add(new PrintAudiogramViewModel());
        m_printElements.Add(new PrintAudiogramLegendViewModel());
        m_printElements.Add(new PrintAudioSymbolsViewModel());
        m_printElements.Add(new PrintAudiometryTableViewModel());

        if (IsElementAvailable(interfacesEnums.ModuleId.Aud, interfacescommon.AudFeature.Hda1Speech))
        {
          // Speech
          m_printElements.Add(new PrintSpeechGraphViewModel());
          m_printElements.Add(new PrintSpeechLegendViewModel());
          m_printElements.Add(new SpeechResultPrintElementViewModel());

          // ACT
          if (IsElementAvailable(interfacesEnums.ModuleId.Aud, interfacesEnums.TestId.ACT))
          {
            m_printElements.Add(new PrintActTableViewModel());
          }

          // QuickSIN
          if (IsElementAvailable(interfacesEnums.ModuleId.Aud, interfacesEnums.TestId.QuickSin))
          {
            m_printElements.Add(new QuickSinPrintElementViewModel());
          }
        }

        m_printElements.Add(new PrintStengerViewModel());
        m_printElements.Add(new PrintAblbViewModel());
        m_printElements.Add(new PrintAblbLegendViewModel());
        m_printElements.Add(new PrintSisiTableViewModel());

        // Tinnitus
        m_printElements.Add(new TinnitusTablePrintElementViewModel());
      }

      if (IsElementAvailable(interfacesEnums.ModuleId.Imp))
      {
        // Acoustic Immittance
        m_printElements.Add(new PrintTympViewModel());
        m_printElements.Add(new PrintTympLegendViewModel());
        m_printElements.Add(new PrintTympLegendVerticalViewModel());
        m_printElements.Add(new PrintReflexViewModel());
        m_printElements.Add(new PrintReflexSummaryViewModel());
      }

      if (IsElementAvailable(interfacesEnums.ModuleId.Rem))
      {
        m_printElements.Add(new RemPrintElementViewModel());
      }

      if (IsElementAvailable(interfacesEnums.ModuleId.Lsm))
      {
        m_printElements.Add(new LsmPrintElementViewModel());
      }

      if (IsElementAvailable(interfacesEnums.ModuleId.Rem) || IsElementAvailable(interfacesEnums.ModuleId.Lsm))
      {
        m_printElements.Add(new RemTablePrintElementViewModel());
      }

      if (IsElementAvailable(interfacesEnums.ModuleId.Hit))
      {
        m_printElements.Add(new HitGraphPrintElementViewModel());
        m_printElements.Add(new HitBatteryCurrentGraphPrintElementViewModel());
        m_printElements.Add(new HitInputOutputGraphPrintElementViewModel());
        m_printElements.Add(new HitAttackReleaseGraphPrintElementViewModel());
      }

      if (IsElementAvailable(interfacesEnums.ModuleId.Vo))
      {
        m_printElements.Add(new VoPrintElementViewModel());
        m_printElements.Add(new VoPrintMultipleElementViewModel());
      }

      if (IsElementAvailable(interfacesEnums.ModuleId.VROA))
      {
        m_printElements.Add(new PrintVROAAudiogramViewModel());
        m_printElements.Add(new PrintVROALogDataViewModel());
        m_printElements.Add(new PrintVROAAudiogramLegendViewModel());
      }

      // Without a controller, only types already in the static registry are added below.
      if (m_moduleController != null)
      {
        foreach (interfaces.ModuleInterface.IModule module in m_moduleController.ShownModules)
        {
          Type[] elements = module.PrintElements;
          if (elements != null && IsElementAvailable(module.ModuleId))
          {
            foreach (Type elementType in elements)
            {
              RegisterExternalElement(elementType);
            }
          }
        }
      }

      foreach (Type elementType in m_externalElements)
      {
        // Types without a public parameterless constructor are skipped, as are results that are
        // not print elements.
        ConstructorInfo constructor = elementType.GetConstructor(Array.Empty<Type>());
        if (constructor != null)
        {
          PrintElementViewModel vm = constructor?.Invoke(null) as PrintElementViewModel;
          if (vm != null)
          {
            m_printElements.Add(vm);
          }
        }
      }
    }

    /// <summary>
    /// The new page is numbered one past the highest existing number. Its handlers are attached
    /// before it is added, and adding it makes it SelectedPage through OnPagesCollectionChanged.
    /// The page size comes from the template's page data, and the template is marked as changed and
    /// initialized again.
    /// </summary>
    private void AddPage(PrintTemplateVM template = null)
    {
      if (template == null)
      {
        template = CurrentTemplate;
      }

      PrintPageLayoutVM layout = new PrintPageLayoutVM { PageNumber = GetNewPageNumber() };

      layout.Cells.CollectionChanged += OnCellsCollectionChanged;

      layout.CellPageChanged += OnLayoutViewModelCellPageChanged;
      layout.PageContentSizeChanged += OnPageContentSizeChanged;

      layout.Width = template.PageData.PageSize.Width;
      layout.Height = template.PageData.PageSize.Height;

      template.Pages.Add(layout);

      OnPropertyChanged(nameof(IsSinglePage));
      // Announcing PageZoom fires ZoomSliderChange so the view applies the zoom to the new page.
      OnPropertyChanged(nameof(PageZoom));
      OnPropertyChanged(nameof(CurrentPageNumberDisplay));

      template.HasUnsavedData = true;
  
      template.Initialize(PrintSettings);
    }

    /// <summary>
    /// Used for an existing template: it attaches the same page handlers as AddPage and gives each
    /// loaded cell its settings, text-format and delete commands. Each element is loaded with
    /// false.
    /// </summary>
    private void LoadPage(PrintTemplateVM template = null)
    {
      if (template == null)
      {
        template = CurrentTemplate;
      }

      foreach (PrintPageLayoutVM page in template.Pages)
      {
        page.Cells.CollectionChanged += OnCellsCollectionChanged;
        page.CellPageChanged += OnLayoutViewModelCellPageChanged;
        page.PageContentSizeChanged += OnPageContentSizeChanged;

        foreach (PrintCellVM cell in page.Cells)
        {
          cell.PrintElementVM.Load(false);
          cell.SettingsCommand = new Command(CellSettings);
          if (cell.PrintElementVM.HasTextTools)
          {
            cell.FormatTextCommand = new Command(CellTextFormatting);
          }

          cell.DeleteCommand = new Command(page.Delete);
        }
      }
      // No page is added here, so page 1 is selected explicitly. Setting PageMargin also writes
      // the template's margin back into the settings.
      SelectedPage = CurrentTemplate.Pages.FirstOrDefault(x => x.PageNumber == 1);
      PageMargin = CurrentTemplate.PageData.PageMargin;

      OnPropertyChanged(nameof(CurrentPageNumberDisplay));
      OnPropertyChanged(nameof(IsSinglePage));
      OnPropertyChanged(nameof(PageZoom));

      template.HasUnsavedData = false;
    }

    // NOTE: Step #1 of Page Deletion Process - Delete pages in Editor Window if desired
    private void DeleteLayout(object parameter)
    {
      if (parameter is PrintPageLayoutVM page)
      {
        if (Equals(SelectedPage, page))
        {
          // determine new page to be displayed in the preview window after page was deleted
          if (page.PageNumber == 1) // if deleted page is first in the view, then the new should be the second one if avaialble
          {
            SelectedPage = CurrentTemplate.Pages.First(x => x.PageNumber == 2);
          }

          // deleted page is last in view
          else if (page.PageNumber > 1)
          {
            int newPage = page.PageNumber + 1;
            SelectedPage = CurrentTemplate.Pages.FirstOrDefault(x => x.PageNumber == newPage);

            // if the current page was the last in view and only one page is remaining,
            // the SelectedPage is currently not assigend --> do so here
            if (SelectedPage == null) // deleted page was last in view but not the last remaining in the view
            {
              // take the previous page
              newPage = page.PageNumber - 1;
              SelectedPage = CurrentTemplate.Pages.FirstOrDefault(x => x.PageNumber == newPage);
            }
          }
        }

        // remove from viewmodel
        CurrentTemplate.Pages.Remove(CurrentTemplate.Pages.First(x => x == page));

        // check if only one page remains - if so, clear all changes before
        if (CurrentTemplate.Pages.Count == 1)
        {
          CurrentTemplate.Pages[0].PageNumber = 1; // was deleted, reset page Number to default
          OnPropertyChanged(nameof(IsSinglePage));
        }

        // if two or more pages remain, reset page numbers
        else if (CurrentTemplate.Pages.Count > 1)
        {
          int pageNumber = 1;
          foreach (PrintPageLayoutVM item in CurrentTemplate.Pages)
          {
            item.PageNumber = pageNumber++;
          }
        }

        OnPropertyChanged(nameof(CurrentPageNumberDisplay));
      }
    }

    // NOTE: Helper Function for add/delete pages
    private int GetNewPageNumber()
    {
      int result = 0;
      foreach (PrintPageLayoutVM item in CurrentTemplate?.Pages)
      {
        if (item.PageNumber > result)
        {
          result = item.PageNumber;
        }
      }

      return ++result;
    }

    /// <summary>
    /// The new content size is stored in the page data, and CurrentTemplate is announced again so
    /// bindings that depend on it refresh.
    /// </summary>
    private void OnPageContentSizeChanged(object sender, SizeChangedEventArgs e)
    {
      CurrentTemplate.PageData.PageContentSize = e.NewSize;
      OnPropertyChanged(nameof(CurrentTemplate));
    }

    /// <summary>
    /// Only the first added item is handled. It gets the settings command, the text-format command
    /// when it has text tools, and the editor's current Sessions, Client and User. Any change to a
    /// cell collection, removals included, marks the template as unsaved.
    /// </summary>
    private void OnCellsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          if (e.NewItems.Count > 0)
          {
            PrintCellVM cell = e.NewItems[0] as PrintCellVM;
            if (cell != null)
            {
              cell.SettingsCommand = new Command(CellSettings);
              if (cell.PrintElementVM.HasTextTools)
              {
                cell.FormatTextCommand = new Command(CellTextFormatting);
              }
              if (cell.PrintElementVM.Sessions != Sessions)
              {
                cell.PrintElementVM.Sessions = Sessions;
              }
              if (cell.PrintElementVM.Client != Client)
              {
                cell.PrintElementVM.Client = Client;
              }
              if (cell.PrintElementVM.User != User)
              {
                cell.PrintElementVM.User = User;
              }
            }
          }
          break;

        case NotifyCollectionChangedAction.Remove:
          break;
      }

      CurrentTemplate.HasUnsavedData = true;
    }

    /// <summary>
    /// Finds the page whose cells hold the moving element and centres the cell on the drop point: a
    /// point at X 300 with a cell width of 200 gives Cell_X 100. The cell is then added to the
    /// sender page and removed from its old page.
    /// </summary>
    private void OnLayoutViewModelCellPageChanged(object sender, CellPageChangedEventArgs e)
    {
      foreach (PrintPageLayoutVM page in CurrentTemplate.Pages)
      {
        if (page.Cells.Any(x => x.PrintElementVM == e.MovingPrintElement))
        {
          PrintCellVM pageCell = page.Cells.First(x => x.PrintElementVM == e.MovingPrintElement);
          pageCell.Cell_X = e.CellPosition.X - (pageCell.Width / 2);
          pageCell.Cell_Y = e.CellPosition.Y - (pageCell.Height / 2);

          (sender as PrintPageLayoutVM).Cells.Add(pageCell);
          // The Add above has already raised OnCellsCollectionChanged on the target page, so the
          // moved cell keeps its commands and data.
          page.Cells.Remove(pageCell);
          break;
        }
      }
    }

    /// <summary>
    /// Only additions are handled: a newly added page becomes SelectedPage. Removals are covered by
    /// DeleteLayout.
    /// </summary>
    private void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          if (e.NewItems != null && e.NewItems[0] is PrintPageLayoutVM)
          {
            SelectedPage = e.NewItems[0] as PrintPageLayoutVM;
          }
          else
          {
            SelectedPage = null;
          }
          break;
      }
    }

    /// <summary>
    /// If the cell is not on the selected page, the page holding it is selected first, and that
    /// cell becomes the page's SelectedCell. Opening the settings panel then disables hit testing
    /// on all pages through OnPropertyChanged.
    /// </summary>
    private void CellSettings(object parameter)
    {
      PrintCellVM cell = parameter as PrintCellVM;

      if (cell != null)
      {
        if (SelectedPage == null || !SelectedPage.Cells.Contains(cell))
        {
          foreach (PrintPageLayoutVM page in CurrentTemplate.Pages)
          {
            foreach (PrintCellVM item in page.Cells)
            {
              if (item == cell)
              {
                SelectedPage = page;
                SelectedPage.SelectedCell = cell;
                break;
              }
            }
          }
        }
        else
        {
          foreach (PrintCellVM item in SelectedPage.Cells)
          {
            if (item == cell)
            {
              SelectedPage.SelectedCell = cell;
              break;
            }
          }
        }

        IsSettingsOpen = true;
      }
    }

    // NOTE: Text editing function Attach to the command in DataTemplate to fire a modal Window to edit text
    private void CellTextFormatting(object parameter)
    {
      PrintCellVM cell = parameter as PrintCellVM;

      if (cell != null)
      {
        if (cell.PrintElementVM.HasTextTools)
        {
          PrintTextElementViewModel textFieldElement = cell.PrintElementVM as PrintTextElementViewModel;
          if (textFieldElement != null)
          {
            textFieldElement.IsTextFormattingPopupOpen = true;
          }
        }
      }
    }
    #endregion
  }
}
