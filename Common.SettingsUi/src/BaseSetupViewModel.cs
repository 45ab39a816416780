/*
 * Backs a settings window: the view model holds a list of setup tabs and exposes only those whose
 * access level does not exceed the access manager's current level. Every constructor ends in the
 * (name, helpFile, canShowLevel) constructor, which resolves the access manager, builds the
 * filtered tab list and wires both change handlers; the shorter constructors then add one generic
 * tab. When the current access level changes, the filter is re-run, the selection moves off hidden
 * tabs and a virtual hook lets derived classes react. The view is created on first use from a view
 * type that takes this object as its constructor argument.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Icons;
using Common.Interfaces.Access;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SettingsUi.Views;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;


namespace Common.SettingsUi
{
  public class BaseSetupViewModel : PropertyChangeHelper, ISetup
  {
    /// <summary>
    /// Builds a dotted topic path: topic "Foo" with subTopic "Bar" gives "Setup.Foo.Bar", and a
    /// null or empty subTopic gives "Setup.Foo".
    /// </summary>
    public static string MakeHelpTopic( string topic, string subTopic = null )
    {
      return "Setup." + topic + ( string.IsNullOrEmpty( subTopic ) ? "" : ( "." + subTopic ) );
    }

    public static string MakeHelpTopic( TestId testId )
    {
      return MakeHelpTopic( testId.ToString() );
    }


    protected readonly IObservableCollection<ISetupTab> m_setupTabs = new ObservableCollection< ISetupTab >();
    /// <summary>
    /// View creates an instance of this type on first access, passing this object as the single
    /// constructor argument, so changing it after View has been read has no effect.
    /// </summary>
    protected Type             m_viewType = typeof(BaseSetupView);
    private readonly FilteredObservableCollection< ISetupTab > m_shownSetupTabs;
    private ISetupTab m_selectedSetupTab;

    #region Constructors
    public BaseSetupViewModel( string tabName, ISettings settings, TestId testId ) : this( testId )
    {
      this.SetupTabs.Add( new GenericSetupTabViewModel( tabName, null, new SettingsIcon(), settings, null, true ) );
      this.SelectedSetupTab = this.SetupTabs.FirstOrDefault();
    }


    public BaseSetupViewModel( string tabName, IList< ISettings > settings, TestId testId, IList<ISettingViewModel> extraItems = null ) : this( testId )
    {
      this.SetupTabs.Add( new GenericSetupTabViewModel( tabName, null, new SettingsIcon(), settings, extraItems, true ) );
    }

    /// <summary>
    /// The localized short name of the test serves as both this view model's name and its single
    /// tab's name.
    /// </summary>
    public BaseSetupViewModel( ISettings settings, TestId testId ) : this( EnumLocalizationConverter.Convert( testId, "short" ), MakeHelpTopic( testId ) )
    {
      this.SetupTabs.Add( new GenericSetupTabViewModel(m_name, null, new SettingsIcon(), settings, null, true) );
      this.SelectedSetupTab = this.SetupTabs.FirstOrDefault();
    }

    public BaseSetupViewModel( string name, TestId testId ) : this( name, MakeHelpTopic( testId ) )
    {
    }

    public BaseSetupViewModel( TestId testId ) : this( EnumLocalizationConverter.Convert( testId, "short" ), MakeHelpTopic( testId ) )
    {
    }

    public BaseSetupViewModel( string name, string helpFile, bool canShowLevel = true )
    {
      m_name = name;
      m_helpFile = helpFile;
      m_canShowLevel = canShowLevel;
      m_accessManager = SeldavexServiceProvider.Resolve< IAccessManager >();

      m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;
      m_showAccessLevel = m_canShowLevel && m_accessManager != null && ( m_accessManager.CurrentAccessLevel.CanChangeAccess() );
      // The predicate reads the current level each time it runs; the access-level handler calls
      // Update so the shown list follows level changes.
      m_shownSetupTabs = new FilteredObservableCollection<ISetupTab>( m_setupTabs, tab => tab.AccessLevel <= m_accessManager.CurrentAccessLevel );

      ((INotifyPropertyChanged)m_shownSetupTabs).PropertyChanged += OnShowSetupsPropertyChanged;
    }

    #endregion

    /// <summary>
    /// IsShown depends on the shown tab count, so a change of Count is raised again as a change of
    /// IsShown.
    /// </summary>
    private void OnShowSetupsPropertyChanged( object sender, PropertyChangedEventArgs args )
    {
      switch ( args.PropertyName )
      {
        case nameof( FilteredObservableCollection<ISetupTab>.Count ):
          this.OnPropertyChanged( nameof(this.IsShown) );
          break;
      }
    }

    private void OnAccessManagerPropertyChanged( object sender, PropertyChangedEventArgs agrs )
    {
      switch ( agrs.PropertyName )
      {
        case nameof( IAccessManager.CurrentAccessLevel ):
          ShowAccessLevel = m_canShowLevel && m_accessManager.CurrentAccessLevel.CanChangeAccess();
          ShownSetupTabs.Update();
          // Runs after Update so the check sees the new filter result; a selected tab that is now
          // hidden is replaced by the first shown tab, or by null when none remain.
          if (!m_shownSetupTabs.Contains(m_selectedSetupTab))
          {
            this.SelectedSetupTab = m_shownSetupTabs.FirstOrDefault();
          }
          // Called last so overrides see the refreshed tab list, selection and ShowAccessLevel.
          OnAccessLevelChanged(m_accessManager.CurrentAccessLevel);
          break;
      }
    }

    public virtual void OnAccessLevelChanged( AccessLevel accessLevel )
    {
    }

    #region Properties
    private bool IsTabAccessible(ISetupTab tab) => tab.AccessLevel <= m_accessManager.CurrentAccessLevel;
    private bool IsTabVisible( ISetupTab tab )
    {
      foreach( var t in m_shownSetupTabs )
      {
        if( t.AccessLevel <= m_accessManager.CurrentAccessLevel )
        {
          return true;
        }
      }
      return false;
    }

    public IList< ISetupTab > SetupTabs => m_setupTabs;

    public FilteredObservableCollection< ISetupTab > ShownSetupTabs => m_shownSetupTabs;

    public virtual ISetupTab SelectedSetupTab
    {
      get { return m_selectedSetupTab; }
      set { SetProperty( value, ref m_selectedSetupTab ); }
    }

    public ISetupTab FindSetupTab( ISettings settings )
    {
      return m_setupTabs.FirstOrDefault( x => x.Contains( settings ) );
    }

    public string Name => m_name;

    /// <summary>
    /// Created once and cached; later reads return the same element.
    /// </summary>
    public FrameworkElement View => m_view ?? ( m_view = (FrameworkElement)Activator.CreateInstance( m_viewType, new object [] { this } ) );

    public virtual bool IsShown
    {
      // False whenever no tab passes the access filter, even if m_isShown is true.
      get { return m_isShown && m_shownSetupTabs.Count > 0;  }
      set { this.SetProperty( value, ref m_isShown ); }
    }

    public string HelpFile
    {
      get
      {
        // With m_helpFile "Setup.Foo" and a selected tab topic "General" this yields
        // "Setup.Foo.General"; with no selection or no topic the base path is returned.
        if( SelectedSetupTab?.HelpTopic != null )
        {
          return m_helpFile + "." + SelectedSetupTab.HelpTopic;
        }

        return m_helpFile;
      }
    }

    public IAccessManager AccessManager => m_accessManager;

    public bool ShowAccessLevel
    {
      get { return m_showAccessLevel; }
      set { this.SetProperty( value, ref m_showAccessLevel ); }
    }

    /// <summary>
    /// Null when no access manager was resolved.
    /// </summary>
    public List< AccessLevel > AccessLevels => m_accessManager?.AvailableAccessLevels;
    #endregion

    #region Private fields
    protected bool               m_isShown;
    private FrameworkElement     m_view;
    private readonly string      m_name;
    private readonly bool m_canShowLevel;
    private bool m_showAccessLevel;
    private readonly IAccessManager m_accessManager;
    private readonly string      m_helpFile;
    #endregion
  }
}
