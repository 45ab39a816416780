/*
 * View model for the printed tinnitus results table. It keeps the tinnitus session chosen from the
 * sessions it is given and turns that session's tinnitus data set into one row view model per
 * point, ordered by ear side. Setting Sessions and calling Load both refresh the rows.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Data.Tinnitus;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Aud.Tinnitus;
using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Aud.Tinnitus
{
    /// <summary>
    /// TinnitusTablePrintElementViewModel
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class TinnitusTablePrintElementViewModel : PrintElementViewModel
    {
        private ISession m_tinSession;
        
        public override double? DefaultWidth => 700;
        public override double? DefaultHeight => 450;

        public TinnitusTablePrintElementViewModel()
        {
            Name = PrintModuleResources.TinnitusResultsHeader;
            GroupId = PrintElementGroupId.Tinnitus;
            StatusText = Name;

            HasFontSize = true;
            HasHorizontalAlignment = true;
        }

        /// <summary>
        /// Refreshes the rows before the view is built, and returns true in every case. When not
        /// printing, it also attaches an empty settings view.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);
            Update();

            Content = new TinnitusTablePrintElementView(this);
            if (Content != null)
                {
                    if (!printing)
                    {
                        SettingsView = new EmptyElementSettingsView();
                    }

                    return true;
                }

            return true;
        }
        public IEnumerable<TinnitusPointViewModel> TinnitusPoints { get; private set; }
        
        private void Update()
        { 
            // Without a tinnitus session, the existing rows are left as they are.
            if (m_tinSession == null) { return; }

            var tinnitusDataSet = m_tinSession.FirstOrDefault(n => n.TestId == TestId.Tinnitus) as TinnitusDataSet;
            if (tinnitusDataSet != null)
            {
                // The query is deferred, so each enumeration reruns it over the data set and
                // creates fresh row view models.
                TinnitusPoints = tinnitusDataSet.OrderBy(s => s.Earside).Select(p => new TinnitusPointViewModel(p));
                OnPropertyChanged(nameof(TinnitusPoints));
            }
        }

        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;
                if (Sessions != null)
                {
                    // The first Tinnitus session is used. Setting Sessions to null keeps the
                    // session found earlier.
                    m_tinSession = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Tinnitus);
                }
                Update();
            }
        }
    }
}
