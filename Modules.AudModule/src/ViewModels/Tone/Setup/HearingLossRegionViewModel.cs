/*
 * Represents one hearing loss region as an editable row whose Level is the region's upper bound.
 * The split, delete and level edits keep the region list contiguous by moving a neighbouring
 * region's boundary along with this one. At each call the row reads the region list from the
 * settings object's currently selected setting and finds its own position by looking up its
 * region. A region whose StopLevel is 120 counts as the last one, and that flag is recomputed
 * whenever the region reports a StopLevel change.
 */
namespace Modules.AudModule.ViewModels.Tone.Setup
{
   using Common.Config.TestSettings.Aud.ToneAudiometry;
   using Seldavex.MvvmTools.Commands;
   using Seldavex.MvvmTools.Helpers.Implementations;
   using System.ComponentModel;

   public class HearingLossRegionViewModel : PropertyChangeHelper
   {
      //---------------------------------------------------------------------------------------
      #region Fields

      private readonly HearingLossRegionSettings m_settings;
      private readonly HearingLossRegion m_region;
      /// <summary>
      /// True when the region ends at 120; the Level of such a region cannot be edited.
      /// </summary>
      private bool m_isLast;

      #endregion

      //---------------------------------------------------------------------------------------
      #region Constructors

      public HearingLossRegionViewModel(HearingLossRegionSettings settings, HearingLossRegion region)
      {
         m_settings = settings;
         m_region = region;

         IsLast = m_region.StopLevel == 120;

         DeleteCommand = new ManualCommand(Delete, () => !IsLast || m_region.StopLevel != 0);
         // A split needs a span of at least 10 so that each half keeps at least 5. For example,
         // 25..35 splits into 25..30 and 30..35.
         SplitCommand = new ManualCommand(Split, () => m_region.StopLevel - m_region.StartLevel >= 10);

         // Keeps IsLast and Level current when the region's StopLevel is changed from elsewhere,
         // for example by a neighbour's edit.
         m_region.PropertyChanged += OnSettingPropertyChanged;
      }


      #endregion

      //---------------------------------------------------------------------------------------
      #region Properties

      private HearingLossRegionSetting RegionSetting => m_settings.SelectedHearingLossRegionSetting;

      //---------------------------------------------------------------------------------------
      private System.Collections.ObjectModel.ObservableCollection<HearingLossRegion> Regions => RegionSetting.Regions;

      //---------------------------------------------------------------------------------------
      private void OnSettingPropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         if (args.PropertyName == nameof(m_region.StopLevel))
         {
            IsLast = m_region.StopLevel == 120;
            OnPropertyChanged(nameof(Level));
         }
      }

      //---------------------------------------------------------------------------------------
      private void Split()
      {
         var index = Regions.IndexOf(m_region);
         // Integer midpoint: 40..70 gives 55, and 25..36 gives 30.
         var level = (m_region.StopLevel + m_region.StartLevel) / 2;

         // The new lower part copies the current region's start, description and color and ends at
         // the midpoint.
         var lowerSession = new HearingLossRegion { Color = m_region.Color, Description = m_region.Description, StartLevel = m_region.StartLevel, StopLevel = level };
         m_region.StartLevel = level;

         // Inserting at the current index puts the new part before this region, which now starts
         // at the midpoint, so the order stays ascending: 40..70 becomes 40..55 followed by
         // 55..70.
         Regions.Insert(index, lowerSession);
      }

      //---------------------------------------------------------------------------------------
      private void Delete()
      {
         var index = Regions.IndexOf(m_region);

         if (index == 0)
         {
            if (Regions.Count > 1)
            {
               // Removing the first region stretches the next one down to -10, the lowest default
               // level.
               Regions[index + 1].StartLevel = -10;
            }
         }
         else if (index == Regions.Count - 1)
         {
            // Removing the last region extends the previous one up to 120.
            Regions[index - 1].StopLevel = 120;
         }
         else
         {
            // A middle region's span is shared between its neighbours at its midpoint: deleting
            // 40..70 leaves the previous region ending at 55 and the next one starting at 55.
            var newLevel = m_region.StartLevel + (m_region.StopLevel - m_region.StartLevel) / 2;
            Regions[index + 1].StartLevel = newLevel;
            Regions[index - 1].StopLevel = newLevel;
         }

         // The region is removed only after the neighbours are adjusted, while the index found
         // above still refers to it.
         Regions.Remove(m_region);
      }

      //---------------------------------------------------------------------------------------
      public int Level
      {
         get => m_region.StopLevel;
         set
         {
            // The last region's upper bound stays fixed at 120.
            if (m_region.StopLevel == value || IsLast)
            {
               return;
            }

            var index = Regions.IndexOf(m_region);
            if (index + 1 < Regions.Count)
            {
               var nextRegion = Regions[index + 1];

               // Clamped so this region and the next each keep at least 5. With this region at
               // 25..40 and the next at 40..70, a value of 68 becomes 65 and 27 becomes 30. The
               // lower bound is applied last, so it wins if the two limits conflict.
               if (value > nextRegion.StopLevel - 5)
               {
                  value = nextRegion.StopLevel - 5;
               }

               if (value < m_region.StartLevel + 5)
               {
                  value = m_region.StartLevel + 5;
               }

               // The next region starts where this one now stops, which keeps the bands
               // contiguous.
               nextRegion.StartLevel = value;
            }

            // Without a following region, the value is stored unclamped.
            m_region.StopLevel = value;
            OnPropertyChanged();
         }
      }

      //---------------------------------------------------------------------------------------
      public HearingLossRegion Region => m_region;

      //---------------------------------------------------------------------------------------
      public bool IsLast
      {
         get => m_isLast;
         set => SetProperty(value, ref m_isLast);
      }

      //---------------------------------------------------------------------------------------
      public ManualCommand DeleteCommand { get; }

      //---------------------------------------------------------------------------------------
      public ManualCommand SplitCommand { get; }

      #endregion
   }
}
