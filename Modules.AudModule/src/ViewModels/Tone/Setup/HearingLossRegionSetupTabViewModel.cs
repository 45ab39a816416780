/*
 * Backs the settings tab for editing hearing loss regions by exposing the selected region setting
 * of a HearingLossRegionSettings instance and mirroring that setting's regions as row view models.
 * A converter collection wraps the selected setting's region list and builds a
 * HearingLossRegionViewModel for each region. When the settings object reports a new selected
 * setting, the wrapped list is swapped and the dependent properties are announced again. Editing
 * rights combine the current access level with the selected setting's read-only flag, and a change
 * of access level re-announces both flags. The default command rewrites the selected setting's
 * regions to five standard bands.
 */
namespace Modules.AudModule.ViewModels.Tone.Setup
{
   using Common.Config.TestSettings.Aud.ToneAudiometry;
   using Common.Icons;
   using Common.Interfaces.Enums;
   using Common.Localization.Properties;
   using Common.SettingsUi;
   using Seldavex.MvvmTools.Collections;
   using Seldavex.MvvmTools.Collections.Interfaces;
   using Seldavex.MvvmTools.Commands;
   using Seldavex.MvvmTools.Helpers.Implementations;
   using Modules.AudModule.Views.Tone.Setup;
   using System.Windows;
   using System.Windows.Input;
   using System.Windows.Media;

   /// <summary>
   ///    Implements a tab content view model for the hearing loss region settings.
   /// </summary>
   internal class HearingLossRegionSetupTabViewModel : BaseSetupTabViewModel
   {
      //---------------------------------------------------------------------------------------
      #region Fields

      private readonly HearingLossRegionSettings m_hearingLossSettings;

      /// <summary>
      /// The wrapper is kept for the life of the tab and only its base collection is replaced when
      /// the selection changes, so views bound to Parts stay attached.
      /// </summary>
      private ConverterObservableCollection<HearingLossRegion, HearingLossRegionViewModel> m_parts;

      private bool m_isSwatchExpanded;
      /// <summary>
      /// The picker section starts expanded and the swatch section starts collapsed.
      /// </summary>
      private bool m_isPickerExpanded = true;

      #endregion

      //---------------------------------------------------------------------------------------
      #region Constructors

      /// <summary>
      ///    Initializes an instance of the <see cref="HearingLossRegionSetupTabViewModel" /> type.
      /// </summary>
      /// <param name="hearingLossSettings">Current hearing loss region settings.</param>
      public HearingLossRegionSetupTabViewModel(HearingLossRegionSettings hearingLossSettings)
         : base(SettingsResources.HearingLoss_Group, "HearingLossLevels")
      {
         // This must be assigned before the collection is built, because Regions reads the
         // selected setting from it.
         m_hearingLossSettings = hearingLossSettings;

         // Regions is null when no setting is selected. Each row gets the whole settings object,
         // so it can reach the region list of whichever setting is selected when it acts.
         m_parts = new ConverterObservableCollection<HearingLossRegion, HearingLossRegionViewModel>(Regions,
            r => new HearingLossRegionViewModel(m_hearingLossSettings, r));

         // Lets a selection made elsewhere on the settings object re-point the rows.
         m_hearingLossSettings.PropertyChanged += OnSettingsPropertyChanged;
         // The access manager comes from the base class, and the handler is attached only when one
         // is present.
         if (m_accessManager != null)
         {
            m_accessManager.PropertyChanged += OnAccessManagerPropertyChanged;
         }

         // No can-execute condition is given, so this command is not gated on CanEdit here.
         SetDefaultCommand = new ManualCommand(LoadDefaults);
      }

      #endregion

      //---------------------------------------------------------------------------------------
      #region Properties
      public HearingLossRegionSetting SelectedHearingLossRegionSetting 
      { 
         // Returns null when the settings object is null.
         get => m_hearingLossSettings?.SelectedHearingLossRegionSetting;
         private set 
         {
            // Writing the setting that is already selected returns early and raises no
            // notifications.
            if (value == m_hearingLossSettings.SelectedHearingLossRegionSetting)
            {
               return;
            }

            m_hearingLossSettings.SelectedHearingLossRegionSetting = value;

            OnPropertyChanged();
            // Parts is announced as well, because its rows belong to the selected setting.
            OnPropertyChanged(nameof(Parts));
         }
      }

      //---------------------------------------------------------------------------------------
      private IObservableCollection<HearingLossRegion> Regions => SelectedHearingLossRegionSetting?.Regions;

      //---------------------------------------------------------------------------------------
      private void OnSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
      {
         // Only a change of the selected setting is handled; other settings properties are
         // ignored.
         if (args.PropertyName == nameof(m_hearingLossSettings.SelectedHearingLossRegionSetting))
         {
            // Points the existing wrapper at the new setting's regions instead of building a new
            // collection.
            m_parts.BaseCollection = Regions;
            OnPropertyChanged(nameof(SelectedHearingLossRegionSetting));
            // A different setting can have a different read-only flag, so IsSelectedReadOnly and
            // CanEdit are refreshed as well.
            OnPropertyChanged(nameof(IsSelectedReadOnly));
            OnPropertyChanged(nameof(CanEdit));
         }
      }

      //---------------------------------------------------------------------------------------
      private void LoadDefaults()
      {
         // This is set before the null check, so descriptions are switched on even when no setting
         // is selected.
         m_hearingLossSettings.ShowDescriptions = true;

         // Replaces the selected setting's regions in place, so the row collection follows through
         // its collection-change notifications. Nothing is replaced when no setting is selected.
         if (Regions == null)
         {
            return;
         }

         // Clearing removes all current rows first, and then each Add produces a new row view
         // model.
         Regions.Clear();
         // The defaults form contiguous bands from -10 to 120. Each StopLevel equals the next
         // band's StartLevel, and the last band ends at 120, the level HearingLossRegionViewModel
         // treats as the final region. Color.FromArgb takes alpha first, then red, green and blue.
         Regions.Add(new HearingLossRegion { Color = Color.FromArgb(0x32, 0x7F, 0xff, 0xd4), FontColor = Color.FromArgb(0x39,0x3F,0x80,0x6A), Description = "Normal", StartLevel = -10, StopLevel = 25 });
         Regions.Add(new HearingLossRegion { Color = Color.FromArgb(0x1E, 0x64, 0x95, 0xED), FontColor = Color.FromArgb(0x55, 0x64, 0x95, 0xED), Description = "Mild", StartLevel = 25, StopLevel = 40 });
         Regions.Add(new HearingLossRegion { Color = Color.FromArgb(0x23, 0x5F, 0x9E, 0xA0), FontColor = Color.FromArgb(0x8B, 0x5F, 0x9E, 0xA0), Description = "Moderate", StartLevel = 40, StopLevel = 70 });
         Regions.Add(new HearingLossRegion { Color = Color.FromArgb(0x1E, 0x48, 0x3D, 0x8B), FontColor = Color.FromArgb(0x65, 0x48, 0x3D, 0x8B), Description = "Severe", StartLevel = 70, StopLevel = 95 });
         Regions.Add(new HearingLossRegion { Color = Color.FromArgb(0x1E, 0x94, 0x00, 0xD3), FontColor = Color.FromArgb(0x76, 0x94, 0x00, 0xD3), Description = "Profound", StartLevel = 95, StopLevel = 120 });
      }

      //---------------------------------------------------------------------------------------
      protected override Common.Interfaces.Setup.ISettings Settings => m_hearingLossSettings;

      /// <summary>
      /// Exposes the settings object itself, for example for its ShowDescriptions flag.
      /// </summary>
      public HearingLossRegionSettings HearingLossRegionSettings => m_hearingLossSettings;

      /// <summary>
      /// Holds one row per region of the selected setting, in the same order as the regions.
      /// </summary>
      public IObservableCollection<HearingLossRegionViewModel> Parts => m_parts;

      //---------------------------------------------------------------------------------------
      private void OnAccessManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
      {
         // CanEdit and CanChangeReadOnly both depend on the access level, so they are announced
         // again whenever it changes.
         if (args.PropertyName == nameof(m_accessManager.CurrentAccessLevel))
         {
            OnPropertyChanged(nameof(CanEdit));
            OnPropertyChanged(nameof(CanChangeReadOnly));
         }
      }

      //---------------------------------------------------------------------------------------
      public bool IsSelectedReadOnly
      {
         // With no selected setting the tab counts as read-only, which also makes CanEdit false.
         get => SelectedHearingLossRegionSetting?.IsReadOnly ?? true;
         set
         {
            // The comparison uses the effective value, so with no selection, setting true does
            // nothing.
            if (value == IsSelectedReadOnly)
            {
               return;
            }

            if (SelectedHearingLossRegionSetting != null)
            {
               SelectedHearingLossRegionSetting.IsReadOnly = value;
            }

            OnPropertyChanged();
            // CanEdit depends on this flag and is announced together with it.
            OnPropertyChanged(nameof(CanEdit));

            UpdateCommands();
         }
      }

      //---------------------------------------------------------------------------------------
      /// <summary>
      ///    Gets a value indicating whether the current user can change the read-only state.
      /// </summary>
      public bool CanChangeReadOnly => AccessManager.CurrentAccessLevel >= AccessLevel.Supervisor;

      //---------------------------------------------------------------------------------------
      /// <summary>
      ///    Gets a value indicating whether the current account can edit settings.
      /// </summary>
      public bool CanEdit => AccessManager.CurrentAccessLevel.CanSupervise() && !IsSelectedReadOnly;

      //---------------------------------------------------------------------------------------
      private void UpdateCommands()
      {
      }

      //---------------------------------------------------------------------------------------
      public bool IsPickerExpanded
      {
         get => m_isPickerExpanded;
         set => SetProperty(value, ref m_isPickerExpanded);
      }

      //---------------------------------------------------------------------------------------
      public bool IsSwatchExpanded
      {
         get => m_isSwatchExpanded;
         set => SetProperty(value, ref m_isSwatchExpanded);
      }

      //---------------------------------------------------------------------------------------
      public ICommand SetDefaultCommand { get; }

      //---------------------------------------------------------------------------------------
      protected override UIElement CreateIcon()
      {
         return new LevelOfHearingLossIcon();
      }

      //---------------------------------------------------------------------------------------
      protected override UIElement CreateView()
      {
         // Passes this instance so the view binds to this tab.
         return new HearingLossRegionSetup(this);
      }

      #endregion
   }
}
