namespace Common.SettingsUi
{
  using System.Windows.Controls;

  /// <summary>
  /// Generic settings view.
  /// </summary>
  public partial class GenericSetupView : UserControl
  {
    #region Public Methods

    /// <summary>
    /// Default constructor
    /// </summary>
    public GenericSetupView()
    {
      InitializeComponent();
    }


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="context">Data context</param>
    public GenericSetupView(object context)
    {
      // Set before InitializeComponent so bindings in the XAML resolve against the given context
      // from the first layout pass, not against an inherited one.
      DataContext = context;
      InitializeComponent();
    }

    #endregion
  }
}
