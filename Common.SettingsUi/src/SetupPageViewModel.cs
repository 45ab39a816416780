namespace Common.SettingsUi
{
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Linq;
  using System.Reflection;

  using Common.Config.Attributes;
  using Common.Interfaces.Access;
  using Common.Interfaces.Setup;

  using Seldavex.MvvmTools.Collections;
  using Seldavex.MvvmTools.Collections.Interfaces;
  using Seldavex.MvvmTools.Services;

  using ViewModels;


  /// <summary>
  /// Setup page view model.
  /// Contains setting view models
  /// </summary>
  public class SetupPageViewModel
  {
    #region Fields

    private IList<ISettings> m_sources;
    private readonly IList<ISettingViewModel> m_extraItems;
    private readonly bool m_canShowLevels;
    private readonly IObservableCollection<ISettingViewModel> m_viewModels = new ObservableCollection<ISettingViewModel>();
    private readonly SortedObservableCollection<ISettingViewModel> m_sortedViewModels;
    private FilteredObservableCollection<ISettingViewModel> m_filteredViewModels;

    private IAccessManager m_accessManager;
    private bool m_reverseOrder;

    #endregion


    #region Public Methods

    private SetupPageViewModel()
    {
      // Entries are ordered by their Index only. Equal indexes have no defined order between them.
      m_sortedViewModels = new SortedObservableCollection<ISettingViewModel>(m_viewModels, (x, y) => x.Index - y.Index);
    }


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="sources">Sources settings</param>
    /// <param name="extraItems">Extra items of page</param>
    /// <param name="canShowLevels">Indicator of availability to show level for contained settings. Value 'true' by default</param>
    public SetupPageViewModel(IList<ISettings> sources, IList<ISettingViewModel> extraItems = null, bool canShowLevels = true)
      : this()
    {
      m_sources = sources;
      m_extraItems = extraItems;
      m_canShowLevels = canShowLevels;
      // Only observable source lists are watched. A plain list is read again only through
      // SetSource or a ReverseOrder change.
      if (sources is IObservableCollection<ISettings> observable)
      {
        observable.CollectionChanged += OnSourcesCollectionChanged;
      }
    }


    /// <summary>
    /// Constructor by source settings
    /// </summary>
    /// <param name="source">Source settings</param>
    /// <param name="extraItems">Extra items of page</param>
    /// <param name="canShowLevels">Indicator of availability to show level for contained settings. Value 'true' by default</param>
    public SetupPageViewModel(ISettings source, IList<ISettingViewModel> extraItems = null, bool canShowLevels = true)
      : this(new List<ISettings> { source }, extraItems, canShowLevels)
    {
    }


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="sources">Sources settings</param>
    /// <param name="extraItems">Extra items of page</param>
    public SetupPageViewModel(IObservableCollection<ISettings> sources, IList<ISettingViewModel> extraItems = null)
      : this(sources, extraItems, true)
    {
    }


    /// <summary>
    /// Name of target to adjust view
    /// </summary>
    public string TargetName { get; set; }


    /// <summary>
    /// Sets new sources
    /// </summary>
    /// <param name="sources">Sources to reset</param>
    public void SetSource(IList<ISettings> sources)
    {
      // The handler is detached from the old list first, so a replaced observable no longer
      // triggers Create on this page.
      if (m_sources is IObservableCollection<ISettings> oldObservable)
      {
        oldObservable.CollectionChanged -= OnSourcesCollectionChanged;
      }

      m_sources = sources;
      if (m_sources is IObservableCollection<ISettings> observable)
      {
        observable.CollectionChanged += OnSourcesCollectionChanged;
      }

      Create();
    }


    /// <summary>
    /// Sets new source
    /// </summary>
    /// <param name="source">Source to reset</param>
    public void SetSource(ISettings source)
    {
      SetSource(new List<ISettings> { source });
    }
    

    /// <summary>
    /// Controls the order of parameters. If true, view settings first, then settings
    /// </summary>
    public bool ReverseOrder
    {
      get => m_reverseOrder;
      set
      {
        if (value == m_reverseOrder)
        {
          return;
        }

        m_reverseOrder = value;
        // Nothing is rebuilt before the first build. Create then uses the new order once
        // ViewModels is first read.
        if (m_viewModels.Count != 0)
        {
          Create();
        }
      }
    }


    private void Create()
    {
      // A full rebuild from scratch: every setting view model is recreated from the sources, and
      // extra items are added again.
      m_viewModels.Clear();
      if (!ReverseOrder)
      {
        foreach (var config in m_sources)
        {
          Create(config);
        }
      }

      if (m_extraItems != null)
      {
        foreach (var svm in m_extraItems)
        {
          m_viewModels.Add(svm);
        }
      }

      if (ReverseOrder)
      {
        foreach (var config in m_sources)
        {
          Create(config);
        }
      }
    }


    private void OnSourcesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
    {
      // Changes that arrive before ViewModels is first read are ignored, because the first read
      // builds from the current list anyway.
      if (m_filteredViewModels != null)
      {
        Create();
      }   
    }


    /// <summary>
    /// Indicator if source settings is included
    /// </summary>
    /// <param name="settings">Source settings.</param>
    /// <returns>'true', if source settings is contained</returns>
    public bool Contains(ISettings settings)
    {
      // Sources are compared by reference. Extra items are asked whether they wrap the settings
      // themselves.
      return m_sources.FirstOrDefault(x => x == settings) != null || m_extraItems?.FirstOrDefault(x => x.Contains(settings)) != null;
    }

    #endregion


    #region Properties

    /// <summary>
    /// Setting view models
    /// </summary>
    public IObservableCollection<ISettingViewModel> ViewModels
    {
      get
      {
        if (m_filteredViewModels == null)
        {
          // The page is built lazily. The filter is attached after the first build, so from then
          // on it follows changes in m_viewModels through the sorted view.
          Create();
          m_filteredViewModels = new FilteredObservableCollection<ISettingViewModel>(m_sortedViewModels, IsAccessible);
        }

        return m_filteredViewModels;
      }
    }

    #endregion


    #region Private Methods

    /// <summary>
    /// Creates setting view models.
    /// </summary>
    private void Create(ISettings source)
    {
      if (source == null)
      {
        return;
      }

      if (m_accessManager == null)
      {
        m_accessManager = SeldavexServiceProvider.ResolveOrDefault<IAccessManager>();
      }

      if (m_accessManager != null)
      {
        // Detached before subscribing, so at most one handler is attached however often the page
        // is rebuilt.
        m_accessManager.PropertyChanged -= OnAccessManagerPropertyChanged;
        m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;
      }

      Populate(source, source.GetType().GetProperties());
    }


    private void Populate(ISettings source, PropertyInfo[] properties)
    {
      if (source == null || properties == null)
      {
        return;
      }

      foreach (var property in properties)
      {
        var doNotShowOverride = property.GetCustomAttribute<DoNotShowAttribute>(true);
        // DoNotShow receives the owning settings object, so hiding can depend on its runtime
        // state.
        if (doNotShowOverride != null && doNotShowOverride.DoNotShow(source))
        {
          continue;
        }

        if (!string.IsNullOrEmpty(TargetName))
        {
          var target = property.GetCustomAttribute<TargetAttribute>(true);
          if (target != null)
          {
            // The target attribute holds a comma-separated list. The match is exact and
            // case-sensitive, without trimming spaces. Properties without the attribute are shown
            // for every target.
            var targetNames = target.Name.Split(',');
            var targetMatches = false;
            foreach (var t in targetNames)
            {
              if (string.Equals(t, TargetName))
              {
                targetMatches = true;
                break;
              }
            }

            if (!targetMatches)
            {
              continue;
            }
          }
        }

        if (typeof(ISettings).IsAssignableFrom(property.PropertyType))
        {
          // Nested settings are flattened into this page, using the declared property type's
          // properties rather than the runtime type's. A null nested value adds nothing.
          Populate(property.GetValue(source) as ISettings, property.PropertyType.GetProperties());
        }
        else
        {
          m_viewModels.Add(SettingsViewModelFactory.CreateSettingsViewModel(property, source, m_canShowLevels));
        }
        
      }
    }


    private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
      switch (propertyChangedEventArgs.PropertyName)
      {
        case nameof(IAccessManager.CurrentAccessLevel):
          // Only the filter is re-evaluated when the operator's level changes. View models are not
          // recreated.
          m_filteredViewModels?.Update();
          break;
      }
    }


    /// <summary>
    /// Entries are visible when their level does not exceed the operator's current level, or always
    /// when no access manager exists.
    /// </summary>
    private bool IsAccessible(ISettingViewModel svm) => m_accessManager == null || svm.AccessLevel <= m_accessManager.CurrentAccessLevel;

    #endregion
  }
}
