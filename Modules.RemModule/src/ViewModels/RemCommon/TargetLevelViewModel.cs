/*
 * TargetLevel holds an integer input level and a shown flag. TargetLevelViewModel links one
 * TargetLevel to the target curve of the same InputLevel in one or two ear-side collections, kept
 * in arrays indexed by the Earside value. It subscribes to each collection and updates the held
 * curve on Add, Remove and Reset, raising change notifications for the matching properties.
 * IsShown writes through to the level and to each held curve. Dispose must be called to detach the
 * collection handlers.
 */
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Rem;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Specialized;
using System.Linq;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Converts implicitly to its Level, and ToString shows that number.
    /// </summary>
    public class TargetLevel
    {
        public bool IsShown { get; set; } = true;

        public TargetLevel(int level = 0)
        {
            Level = level;
        }

        public int Level { get; set; }

        public static implicit operator int(TargetLevel l)
        {
            return l.Level;
        }

        public override string ToString()
        {
            return Level.ToString();
        }
    }

    public class TargetLevelViewModel : PropertyChangeHelper, IDisposable
    {
        #region Private Field(s)

        /// <summary>
        /// Two slots, one per ear side, indexed by the side's int value. The curve array uses the
        /// same indexing.
        /// </summary>
        private readonly IObservableCollection<ITargetCurveViewModel>[] m_targetCurveViewModels = new IObservableCollection<ITargetCurveViewModel>[2];
        private readonly TargetCurveViewModel[] m_targetCurve = new TargetCurveViewModel[2];

        #endregion Private Field(s)

        #region Constructor(s)
        
        /// <summary>
        /// Only the Left slot is filled, so RightTargetCurve stays null. Items are cast to
        /// TargetCurveViewModel, so the collection must hold only that type.
        /// </summary>
        public TargetLevelViewModel(TargetLevel level, IObservableCollection<ITargetCurveViewModel> targetCurveViewModels) 
        {
            Level = level;

            m_targetCurveViewModels[(int)Common.Interfaces.Enums.Earside.Left] = targetCurveViewModels;
            m_targetCurve[(int)Common.Interfaces.Enums.Earside.Left] = (TargetCurveViewModel)m_targetCurveViewModels[(int)Common.Interfaces.Enums.Earside.Left].FirstOrDefault(n => ((TargetCurveViewModel)n).InputLevel == Level.Level);
            m_targetCurveViewModels[(int)Common.Interfaces.Enums.Earside.Left].CollectionChanged += OnTargetCurveViewModelsCollectionChanged;
        }

        /// <summary>
        /// Either collection may be null. Its slot then stays empty and nothing is subscribed for
        /// it.
        /// </summary>
        public TargetLevelViewModel(TargetLevel level, IObservableCollection<ITargetCurveViewModel> leftTargetCurveViewModels, IObservableCollection<ITargetCurveViewModel> rightTargetCurveViewModels)
        {
            Level = level;

            for(int i = 0; i < 2; ++i)
            {
                var targetCurveViewModels = m_targetCurveViewModels[i] = i == (int)Common.Interfaces.Enums.Earside.Left ? leftTargetCurveViewModels : rightTargetCurveViewModels;
                if (targetCurveViewModels != null)
                {
                    m_targetCurveViewModels[i] = targetCurveViewModels;
                    m_targetCurve[i] = (TargetCurveViewModel)m_targetCurveViewModels[i].FirstOrDefault(n => ((TargetCurveViewModel)n).InputLevel == Level.Level);
                    m_targetCurveViewModels[i].CollectionChanged += OnTargetCurveViewModelsCollectionChanged;
                }
            }
        }

        #endregion Constructor(s)

        #region Public Properties

        /// <summary>
        /// Alias for the left curve. Setting it notifies only "TargetCurve", while SetTargetCurve
        /// notifies both left names.
        /// </summary>
        public TargetCurveViewModel TargetCurve
        {
            get { return m_targetCurve[(int)Common.Interfaces.Enums.Earside.Left]; }
            set { SetProperty(value, ref m_targetCurve[(int)Common.Interfaces.Enums.Earside.Left], "TargetCurve"); }
        }

        public TargetCurveViewModel LeftTargetCurve
        {
            get { return m_targetCurve[(int)Common.Interfaces.Enums.Earside.Left]; }
            set { SetProperty(value, ref m_targetCurve[(int)Common.Interfaces.Enums.Earside.Left], "LeftTargetCurve"); }
        }

        public TargetCurveViewModel RightTargetCurve
        {
            get { return m_targetCurve[(int)Common.Interfaces.Enums.Earside.Right]; }
            set { SetProperty(value, ref m_targetCurve[(int)Common.Interfaces.Enums.Earside.Right], "RightTargetCurve"); }
        }

        /// <summary>
        /// Used by the collection handler. It notifies the property names of the changed side and
        /// also IsShown.
        /// </summary>
        private void SetTargetCurve(Common.Interfaces.Enums.Earside earside, TargetCurveViewModel vm)
        {
            var i = earside.Index();
            if (m_targetCurve[i] == vm)
                return;

            m_targetCurve[i] = vm;
            
            if(i == (int)Common.Interfaces.Enums.Earside.Left)
            {
                OnPropertyChanged("TargetCurve");
                OnPropertyChanged("LeftTargetCurve");
            }
            else
            {
                OnPropertyChanged("RightTargetCurve");
            }

            OnPropertyChanged("IsShown");
        }

        public TargetLevel Level { get; private set; }

        /// <summary>
        /// The getter reads the level's flag. The setter copies the value to every non-null curve,
        /// so both sides show or hide together.
        /// </summary>
        public bool IsShown
        {
            get { return Level.IsShown; }
            set 
            {
                if (value == IsShown)
                    return;

                Level.IsShown = value;

                if(m_targetCurve[(int)Common.Interfaces.Enums.Earside.Left] != null)
                {
                    m_targetCurve[(int)Common.Interfaces.Enums.Earside.Left].IsShown = value;
                }

                if(m_targetCurve[(int)Common.Interfaces.Enums.Earside.Right] != null)
                {
                    m_targetCurve[(int)Common.Interfaces.Enums.Earside.Right].IsShown = value;
                }

                OnPropertyChanged("IsShown");
            }
        }

        #endregion Public Properties

        #region Event Handler(s)

        private void OnTargetCurveViewModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Any sender other than the left collection is treated as the right side.
            var earside = (sender == m_targetCurveViewModels[(int)Common.Interfaces.Enums.Earside.Left]) ? Common.Interfaces.Enums.Earside.Left : Common.Interfaces.Enums.Earside.Right;
            switch(args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    foreach(TargetCurveViewModel addedTargetCurve in args.NewItems)
                    {
                        // A new curve whose InputLevel equals Level and that is not the current
                        // level replaces the held one. For example, with Level 65, an added curve
                        // with InputLevel 65 is taken.
                        if(!addedTargetCurve.IsCurrentLevel && addedTargetCurve.InputLevel == Level.Level)
                        {
                            SetTargetCurve(earside, addedTargetCurve);
                        }
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Remove:
                {
                    foreach(TargetCurveViewModel removedTargetCurve in args.OldItems)
                    {
                        // Removing any matching curve clears the slot for that side.
                        if(!removedTargetCurve.IsCurrentLevel && removedTargetCurve.InputLevel == Level.Level)
                        {
                            SetTargetCurve(earside, null);
                        }
                    }
                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                {
                    // After a reset the whole collection is searched again, taking the first
                    // matching curve or null.
                    SetTargetCurve(earside, (TargetCurveViewModel)m_targetCurveViewModels[earside.Index()].FirstOrDefault(n => ((TargetCurveViewModel)n).InputLevel == Level.Level));
                    break;
                }
                // Replace and Move leave the held curves unchanged.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;
                default: return;
            }
        }

        /// <summary>
        /// Detaches from each non-null collection. The held curves and the level are kept.
        /// </summary>
        public void Dispose()
        {
            foreach(var ovm in m_targetCurveViewModels)
            {
                if (ovm != null)
                {
                    ovm.CollectionChanged -= OnTargetCurveViewModelsCollectionChanged;
                }
            }
        }

        #endregion Event Handler(s)
    }
}
