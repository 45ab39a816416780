namespace Common.SettingsUi
{
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows;

  using Common.Interfaces.Access;
  using Common.Interfaces.Enums;
  using Common.Interfaces.Setup;

  using Seldavex.MvvmTools.Helpers.Implementations;
  using Seldavex.MvvmTools.Services;

  /// <summary>
  /// Base setup tab view model.
  /// View models must be inherited from this.
  /// </summary>
  public abstract class BaseSetupTabViewModel : PropertyChangeHelper, ISetupTab
  {
    #region Fields

    /// <summary>
    /// Page icon
    /// </summary>
    protected UIElement m_icon;

    /// <summary>
    /// Page view
    /// </summary>
    protected UIElement m_view;

    /// <summary>
    /// Extra view
    /// </summary>
    protected UIElement m_extraView;

    /// <summary>
    /// Access level for editing page settings
    /// </summary>
    protected AccessLevel m_accessLevel;


    /// <summary>
    /// Access manager to check operator's level.
    /// </summary>
    protected readonly IAccessManager m_accessManager;

    /// <summary>
    /// Page name
    /// </summary>
    protected string m_name;

    /// <summary>
    /// Help topic
    /// </summary>
    protected string m_helpTopic;

    #endregion


    #region Public Methods

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="name">Page name</param>
    /// <param name="helpTopic">Help topic</param>
    /// <param name="icon">Page icon</param>
    public BaseSetupTabViewModel(string name, string helpTopic, UIElement icon = null)
    {
      // To show or hide editor delegate
      m_accessManager = SeldavexServiceProvider.ResolveOrDefault<IAccessManager>();
      // A weak handler, so the long-lived access manager does not keep tab view models alive.
      m_accessManager?.AddWeakPropertyChangeHandler(OnAccessManagerPropertyChanged);
      m_name = name;
      m_icon = icon;
      m_helpTopic = helpTopic;
      // This virtual call runs before derived constructors, so the override sees only the derived
      // fields' default values. GenericSetupTabViewModel returns null here and computes the level
      // itself.
      if (Settings != null)
      {
        m_accessLevel = Settings.GetAccessLevel();
      }
    }


    /// <summary>
    /// Creates page icon
    /// </summary>
    /// <returns>Page icon</returns>
    protected abstract UIElement CreateIcon();

    /// <summary>
    /// Creates page view
    /// </summary>
    /// <returns>Page view</returns>
    protected abstract UIElement CreateView();
    

    /// <summary>
    /// Icon
    /// </summary>
    public UIElement Icon => m_icon ?? (m_icon = CreateIcon());


    /// <summary>
    /// Page view
    /// </summary>
    public UIElement View => m_view ?? (m_view = CreateView());


    /// <summary>
    /// Extra view
    /// </summary>
    public UIElement ExtraView
    {
      get => m_extraView;
      set => SetProperty(value, ref m_extraView);
    }


    /// <summary>
    /// Page name
    /// </summary>
    public virtual string Name => m_name;

    /// <summary>
    /// Test id
    /// </summary>
    public TestId TestId { get; set; }
    
    /// <summary>
    /// Help topic
    /// </summary>
    public virtual string HelpTopic => m_helpTopic;

    /// <summary>
    /// Indicator if source settings is included
    /// </summary>
    /// <param name="settings">Source settings.</param>
    /// <returns>'true', if source settings is contained</returns>
    public virtual bool Contains(ISettings settings) => Settings != null && Settings == settings;


    /// <summary>
    /// The access level for page settings
    /// </summary>
    public virtual AccessLevel AccessLevel
    {
      get => m_accessLevel;
      set
      {
        // The level is pushed to Settings only on an actual change.
        if (SetProperty(value, ref m_accessLevel) && Settings != null)
        {
          Settings.SetAccessLevel(value: m_accessLevel);
        }
      }
    }


    /// <summary>
    /// Gets the access manager to check operator's level.
    /// </summary>
    protected IAccessManager AccessManager => m_accessManager;


    /// <summary>
    /// Gets the ordered list of all access levels
    /// </summary>
    public virtual IList<AccessLevel> AccessLevels => m_accessManager.AvailableAccessLevels;


    /// <summary>
    /// Gets the level indicator to show the corresponding, required
    /// when the indicator is changed.
    /// </summary>
    public virtual bool ShowAccessLevel => m_accessManager?.CanEditAccessLevels ?? false;

    #endregion


    #region Private Methods

    private void OnAccessManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      switch (args.PropertyName)
      {
        case nameof(IAccessManager.CanEditAccessLevels):
          OnPropertyChanged(nameof(ShowAccessLevel));
          break;
        case nameof(IAccessManager.AvailableAccessLevels):
          // A change in the available levels raises the list and re-raises AccessLevel, so
          // selectors bound to both refresh their items and selection.
          OnPropertyChanged(nameof(AccessLevels));
          OnPropertyChanged(nameof(AccessLevel));
          break;
      }
    }

    #endregion


    #region Protected Properties

    /// <summary>
    /// Gets the settings object
    /// </summary>
    protected abstract ISettings Settings { get; }

    #endregion
  }
}
