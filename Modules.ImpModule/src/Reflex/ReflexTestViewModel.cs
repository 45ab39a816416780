/*
 * Keeps one reflex data set per ear and binds each to the reflex entry inside that ear's session,
 * which is held by the ImpViewModel. UpdateDataSet resolves each side in three ways: it reuses the
 * cached set, or finds the session's Reflex-test entry, or creates a new entry and adds it. When
 * the ear has no session, the slot is cleared. Activate subscribes to ImpViewModel property
 * changes, so replacing a session drops the cached set and rebinds it. Incoming lines arrive
 * through NewDataAvailable, and DeleteReflexLine removes one line or a whole ear after
 * confirmation.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Impedance;
using Common.Data.Impedance.Reflex;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.BaseModule.ViewModels;
using Modules.ImpModule.Views.Reflex;

namespace Modules.ImpModule.ViewModels.Reflex
{
    public class ReflexTestViewModel : BaseTestViewModel
    {
        private readonly ImpViewModel m_impViewModel;
        /// <summary>
        /// Slot 0 backs LeftDataSet and slot 1 backs RightDataSet, indexed via Earside.Index(). A
        /// slot is null until it is resolved, and again whenever that ear has no session.
        /// </summary>
        private readonly ReflexDataSet[] m_dataSet = new ReflexDataSet[NumberOfSides];

        public ReflexTestViewModel(IModuleController moduleController, ImpViewModel impViewModel)
            : base(moduleController, TestId.Reflex, null, null)
        {
            m_impViewModel = impViewModel;
            TympSettings = moduleController.SettingsManager.GetSetting<ImpSettings>().TympSettings;

            // The parameter is cast with as, so a value of any other type reaches DeleteReflexLine
            // as null.
            DeleteReflexLineCommand = new Command(o => DeleteReflexLine(o as ReflexDataLine));
        }

        public TympSettings TympSettings { get; }

        public ReflexDataSet LeftDataSet
        {
            get => m_dataSet[0];
            private set => SetProperty(value, ref m_dataSet[0]);
        }
        public ReflexDataSet RightDataSet
        {
            get => m_dataSet[1];
            private set => SetProperty(value, ref m_dataSet[1]);

        }
        public ImpViewModel ViewModel => m_impViewModel;
        public ImpViewModel ImpViewModel => m_impViewModel;

        public GeneralSettings GeneralSettings => m_impViewModel.GeneralSettings;

        /// <summary>
        /// The ear's session must exist. If it does not, UpdateDataSet leaves the slot null and the
        /// Add below has no set to append to.
        /// </summary>
        public ReflexDataSet NewDataAvailable(Earside earside, ReflexDataLine data)
        {
            if (m_dataSet[earside.Index()] == null)
            {
                UpdateDataSet(earside);
            }
            m_dataSet[earside.Index()].Add(data);

            return m_dataSet[earside.Index()];
        }

        private void OnImpViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(ImpViewModel.LeftSession):
                    // The slot is nulled first so that UpdateDataSet searches the new session for
                    // its own Reflex entry. Otherwise it would push the old ear's set into the new
                    // session.
                    m_dataSet[0] = null;
                    UpdateDataSet(Earside.Left);

                    break;
                case nameof(ImpViewModel.RightSession):
                    m_dataSet[1] = null;
                    UpdateDataSet(Earside.Right);

                    break;
            }
        }

        /// <summary>
        /// A null session means both ears are refreshed; otherwise only the session's own ear is
        /// refreshed.
        /// </summary>
        public override void UpdateDataSet(ISession session = null)
        {
            if (session == null)
            {
                UpdateDataSet(Earside.Both);
            }
            else
            {
                UpdateDataSet(session.Earside);
            }
        }

        private void UpdateDataSet(Earside earside)
        {
            if (earside.IsLikeDualSide())
            {
                UpdateDataSet(Earside.Left);
                UpdateDataSet(Earside.Right);
            }
            else
            {
                var index = earside.Index();
                var session = m_impViewModel.Session?[index];
                if (session == null)
                {
                    m_dataSet[index] = null;
                }
                else
                {
                    // A cached set is kept, but it is re-added if the session no longer contains
                    // it. For example, a set that survived while the session's contents changed is
                    // put back rather than replaced.
                    if (m_dataSet[index] == null)
                    {
                        m_dataSet[index] = (ReflexDataSet)session.FirstOrDefault(n => n.TestId == TestId.Reflex);
                        if (m_dataSet[index] == null)
                        {
                            m_dataSet[index] = new ReflexDataSet();
                            session.Add(m_dataSet[index]);
                        }
                        else if (!session.Contains(m_dataSet[index]))
                            session.Add(m_dataSet[index]);
                    }
                    else if (!session.Contains(m_dataSet[index]))
                        session.Add(m_dataSet[index]);
                }
                // This is raised even when the slot was just set to null, so the view drops its
                // binding to a set that is gone.
                OnPropertyChanged(index == 0 ? nameof(LeftDataSet) : nameof(RightDataSet));
            }
        }

        protected override void SendTelemetry(bool success)
        {
        }

        public override void Activate(bool loadDefaults = true)
        {
            // Returning early skips the base activation, a second handler subscription and the
            // rebinding.
            if (IsActive)
            {
                return;
            }

            base.Activate(loadDefaults);
            m_impViewModel.PropertyChanged += OnImpViewModelPropertyChanged;
            UpdateDataSet(Earside.Both);
        }

        public override void ClearData()
        {
            // The cleared sets are the same instances the sessions hold. Nulling the slots makes
            // UpdateDataSet fetch them from the sessions again and raise the change notifications.
            m_dataSet[0]?.Clear();
            m_dataSet[1]?.Clear();
            m_dataSet[0] = m_dataSet[1] = null;

            UpdateDataSet(Earside.Both);
        }

        /// <summary>
        /// Finds which ear holds the line; Earside.Undefined marks "no ear", and a line in neither
        /// set is ignored.
        /// </summary>
        private void DeleteReflexLine(ReflexDataLine line)
        {
            // The left set is checked first, so a line present in both sets counts as left.
            var earside = m_dataSet[0]?.Contains(line) == true ? Earside.Left : m_dataSet[1]?.Contains(line) == true ? Earside.Right : Earside.Undefined;
            if (earside == Earside.Undefined)
            {
                return;
            }

            // Ctrl deletes every line of that ear, and Shift skips the confirmation question in
            // both branches.
            if (KeyboardHelper.IsCtrlDown)
            {
                if (KeyboardHelper.IsShiftDown || SuiteProps.QuestionMessageBox($"{Resources.DeleteData} : {earside}\n\n" + Resources.Continue_Question))
                {
                    m_dataSet[earside.Index()].Clear();
                }
            }
            else if (KeyboardHelper.IsShiftDown || SuiteProps.QuestionMessageBox($"{Resources.DeleteData} : {earside}, {line.Frequency} {Resources.Hertz}, {line.OutputType} " + "\n\n" + Resources.Continue_Question))
            {
                m_dataSet[earside.Index()].Remove(line);
            }
        }

        public ICommand DeleteReflexLineCommand { get; }

        protected override FrameworkElement GenerateView()
        {
            return new ReflexView(this);
        }
    }
}
