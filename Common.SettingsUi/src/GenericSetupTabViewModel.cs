namespace Common.SettingsUi
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;

  using Common.Config.Attributes;
  using Common.Interfaces.Setup;

  using Seldavex.MvvmTools.Collections.Interfaces;

  using Interfaces.Enums;


  /// <summary>
  /// Generic setup tab view model.
  /// </summary>
  public class GenericSetupTabViewModel : BaseSetupTabViewModel
  {
    #region Fields

    private readonly IList<ISettings> m_sources;
    private readonly SetupPageViewModel m_setupPage;

    #endregion

    #region Public Methods

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Page name</param>
    /// <param name="helpTopic">Help topic</param>
    /// <param name="icon">Page icon</param>
    /// <param name="sources">Sources settings</param>
    /// <param name="extraItems">Extra items of tab</param>
    /// <param name="canShowLevel">Indicator of availability to show level for contained settings. Value 'true' by default</param>
    public GenericSetupTabViewModel(string name, string helpTopic, UIElement icon, IList<ISettings> sources, IList<ISettingViewModel> extraItems = null, bool canShowLevel = true)
      : base(name, helpTopic, icon)
    {
      m_sources = sources;

      // Always show access level if there is no settings
      var showLevel = true;
      var accessLevel = AccessLevel.Developer;
      foreach (var settings in m_sources)
      {
        if (settings == null)
        {
          continue;
        }

        // The tab's level starts from the lowest level found among the non-null sources. If every
        // source is null, or the list is empty, it stays Developer.
        accessLevel = accessLevel.Min(settings.GetAccessLevel());
        var forced = settings.GetType().GetCustomAttributes(typeof(AccessLevelAttribute), true).FirstOrDefault() as AccessLevelAttribute;
        // A single source without a forced AccessLevelAttribute clears showLevel for the whole
        // tab.
        if (forced == null || !forced.Forced)
        {
          showLevel = false;
        }
      }

      // User is the floor. The computed minimum only replaces it when at least one source
      // reported a level below Developer, and even then it is never allowed below User.
      m_accessLevel = AccessLevel.User;
      if (accessLevel != AccessLevel.Developer)
      {
        // All sources force their level and that level is above User, so the per-setting level
        // display is turned off for the contained settings.
        if (accessLevel > m_accessLevel && showLevel)
        {
          canShowLevel = false;
        }

        m_accessLevel = accessLevel.Max(m_accessLevel);
      }

      // Reading ViewModels here builds and filters the page right away. This relies on m_sources
      // and canShowLevel already being final.
      m_setupPage = new SetupPageViewModel(sources, extraItems, canShowLevel);
      accessLevel = AccessLevel.Developer;
      foreach (var viewModel in m_setupPage.ViewModels)
      {
        // The minimum is taken over the view models that pass the access filter for the current
        // operator, so entries hidden at construction do not count.
        accessLevel = accessLevel.Min(viewModel.AccessLevel);
      }

      if (accessLevel != AccessLevel.Developer)
      {
        // Max keeps the level from the sources if the settings are more restrictive. Example:
        // sources give Technician and the settings' minimum is User, so the tab stays at Technician.
        m_accessLevel = accessLevel.Max(m_accessLevel);
      }
    }
    

    /// <summary>
    /// Constructor by source
    /// </summary>
    /// <param name="name">Page name</param>
    /// <param name="icon">Page icon</param>
    /// <param name="source">Source settings</param>
    /// <param name="canShowLevel">Indicator of availability to show level for contained settings. Value 'true' by default</param>
    public GenericSetupTabViewModel(string name, UIElement icon, ISettings source, bool canShowLevel = true)
      : this(name, source?.GetType().Name, icon, source, null, canShowLevel)
    {
    }


    /// <summary>
    /// Constructor by source
    /// </summary>
    /// <param name="source">Source settings</param>
    /// <param name="extraItems">Extra items of tab</param>
    /// <param name="canShowLevel">Indicator of availability to show level for contained settings. Value 'true' by default</param>
    public GenericSetupTabViewModel(ISettings source, IList<ISettingViewModel> extraItems = null, bool canShowLevel = true)
      : this(null, source?.GetType().Name, null, source, extraItems, canShowLevel)
    {
    }


    /// <summary>
    /// Constructor by source
    /// </summary>
    /// <param name="name">Page name</param>
    /// <param name="helpTopic">Help topic</param>
    /// <param name="icon">Page icon</param>
    /// <param name="source">Source settings</param>
    /// <param name="extraItems">Extra items of tab</param>
    /// <param name="canShowLevel">Indicator of availability to show level for contained settings. Value 'true' by default</param>
    public GenericSetupTabViewModel(string name, string helpTopic, UIElement icon, ISettings source, IList<ISettingViewModel> extraItems = null, bool canShowLevel = true)
      : this(name, helpTopic, icon, new List<ISettings> { source }, extraItems, canShowLevel)
    {
    }


    /// <summary>
    /// Constructor by source
    /// </summary>
    /// <param name="name">Page name</param>
    /// <param name="icon">Page icon</param>
    /// <param name="source">Source settings</param>
    /// <param name="extraItems">Extra items of tab</param>
    /// <param name="canShowLevel">Indicator of availability to show level for contained settings. Value 'true' by default</param>
    public GenericSetupTabViewModel(string name, UIElement icon, ISettings source, IList<ISettingViewModel> extraItems = null, bool canShowLevel = true)
      : this(name, source?.GetType().Name, icon, new List<ISettings> { source }, extraItems, canShowLevel)
    {
    }


    /// <summary>
    /// Constructor by setting models
    /// </summary>
    /// <param name="name">Page name</param>
    /// <param name="helpTopic">Help topic</param>
    /// <param name="icon">Page icon</param>
    /// <param name="extraItems">Extra items of tab</param>
    /// <param name="canShowLevel">Indicator of availability to show level for contained settings. Value 'true' by default</param>
    public GenericSetupTabViewModel(string name, string helpTopic, UIElement icon, IList<ISettingViewModel> extraItems, bool canShowLevel = true)
      : this(name, helpTopic, icon, (ISettings)null, extraItems, canShowLevel)
    {
    }


    /// <summary>
    /// Constructor by setting models
    /// </summary>
    /// <param name="name">Page name</param>
    /// <param name="helpTopic">Help topic</param>
    /// <param name="icon">Page icon</param>
    /// <param name="extraItem">Extra item of tab</param>
    /// <param name="canShowLevel">Indicator of availability to show level for contained settings. Value 'true' by default</param>
    public GenericSetupTabViewModel(string name, string helpTopic, UIElement icon, ISettingViewModel extraItem, bool canShowLevel = true)
      : this(name, helpTopic, icon, (ISettings)null, new List<ISettingViewModel> {extraItem}, canShowLevel)
    {
    }


    /// <summary>
    /// Constructor by list of sources
    /// </summary>
    /// <param name="name">Page name</param>
    /// <param name="helpTopic">Help topic</param>
    /// <param name="icon">Page icon</param>
    /// <param name="sources">Sources settings</param>
    /// <param name="extraItems">Extra items of tab</param>
    /// <param name="canShowLevel">Indicator of availability to show level for contained settings. Value 'true' by default</param>
    public GenericSetupTabViewModel(string name, string helpTopic, UIElement icon, IObservableCollection<ISettings> sources, IList<ISettingViewModel> extraItems = null, bool canShowLevel = true)
      : this(name, helpTopic, icon, (IList<ISettings>)sources, extraItems, canShowLevel)
    {
    }


    /// <summary>
    /// Controls the order of parameters. If true, view settings first, then settings
    /// </summary>
    public bool ReverseOrder
    {
      get => m_setupPage?.ReverseOrder ?? false;
      set
      {
        if (m_setupPage != null)
        {
          m_setupPage.ReverseOrder = value;
        }
      }
    }


    /// <summary>
    /// Indicator if source settings is included
    /// </summary>
    /// <param name="settings">Source settings.</param>
    /// <returns>'true', if source settings is contained</returns>
    public override bool Contains(ISettings settings)
    {
      // m_setupPage is always assigned in the main constructor, so this never sees null once
      // construction has finished.
      return m_setupPage.Contains(settings);
    }

    #endregion


    #region Protected Methods

    /// <summary>
    /// Creates page icon
    /// </summary>
    /// <returns>Page icon</returns>
    protected override UIElement CreateIcon()
    {
      return m_icon;
    }


    /// <summary>
    /// Creates page view
    /// </summary>
    /// <returns>Page view</returns>
    protected override UIElement CreateView()
    {
      return new GenericSetupView(this);
    }


    #endregion


    #region Protected Properties

    /// <summary>
    /// Gets the settings object
    /// </summary>
    protected override ISettings Settings => null;

    /// <summary>
    /// The access level for configuration
    /// </summary>
    public override AccessLevel AccessLevel
    {
      get => m_accessLevel;
      set
      {
        // Sources are only pushed when the value actually changes. Null entries in m_sources are
        // skipped.
        if (!SetProperty(value, ref m_accessLevel))
        {
          return;
        }

        // Passes the property getter, which returns the just-stored m_accessLevel, so every source
        // receives the same value.
        foreach (var source in m_sources)
        {
          source?.SetAccessLevel(value: AccessLevel);
        }
      }
    }


    /// <summary>
    /// Gets the settings page to configure
    /// </summary>
    public SetupPageViewModel SetupPage => m_setupPage;

    #endregion
  }

}
