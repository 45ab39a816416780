/*
 * Edits the audiometry result at one fixed frequency, keeping the editor's own copy of status and
 * levels in sync with the matching data point inside a shared curve collection. The constructor
 * subscribes to the collection and picks the first point at the frequency. Collection events then
 * choose the tracked point again. The private AudiometryDataPoint setter moves the point
 * subscription and copies the point's values into the public properties. Setting Level creates the
 * point in the collection, or removes it when the level is cleared, so status and masking entered
 * earlier are carried into a newly created point.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Aud
{
    public class AudometryDataPointEditorViewModel : BaseViewModel
    {
        private readonly int m_frequency;
        private readonly AudiometryCurveData m_audiometryCurveData;
        private AudStatus m_status;

        /// <summary>
        /// These are the choices offered for Status; Undefined is not among them.
        /// </summary>
        private readonly List<AudStatus> m_statuses = new List<AudStatus>(2)
                                                      {AudStatus.Heard, AudStatus.NoResponse};

        private int? m_level;
        private int? m_unmaskedLevel;
        private int? m_maskingLevel;
        private AudiometryDataPoint m_audiometryDataPoint;

        public AudometryDataPointEditorViewModel(int frequency, AudiometryCurveData audiometryCurveData)
        {
            m_frequency = frequency;
            m_audiometryCurveData = audiometryCurveData;
            m_audiometryCurveData.CollectionChanged += OnAudiometryCurveDataCollectionChanged;

            // Going through the property setter loads the point's status and levels into the
            // editor and subscribes to its changes; when there is no point, the fields keep their
            // defaults.
            AudiometryDataPoint = m_audiometryCurveData.FirstOrDefault(n => n.Frequency == m_frequency);
        }

        private void OnAudiometryCurveDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in args.NewItems.Cast<AudiometryDataPoint>())
                    {
                        if (item.Frequency != m_frequency) continue;

                        // A point at this frequency is adopted when nothing is tracked yet, or
                        // when it is masked, so a newly added masked point takes over from the one
                        // being edited.
                        if (m_audiometryDataPoint == null || item.IsMasked)
                            AudiometryDataPoint = item;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Only removal of the tracked point matters: the editor falls back to the
                    // first remaining point at this frequency, or to null when none is left, in
                    // which case its fields keep their last values.
                    foreach (var item in args.OldItems.Cast<AudiometryDataPoint>())
                        if (item == m_audiometryDataPoint)
                            AudiometryDataPoint =
                                m_audiometryCurveData.FirstOrDefault(n => n.Frequency == m_frequency);
                    break;

                // Reset carries no item lists, so the point is picked again from the whole
                // collection.
                case NotifyCollectionChangedAction.Reset:
                    AudiometryDataPoint = m_audiometryCurveData.FirstOrDefault(n => n.Frequency == m_frequency);
                    break;

                // Replace and Move leave the tracked point unchanged.
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    break;

                default:
                    // Reached only for action values outside the enumeration.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public AudStatus Status
        {
            get => m_status;
            set
            {
                if (value == m_status) return;
                m_status = value;
                // With no point, the status is only kept, and it is used when Level later creates
                // a point.
                if (m_audiometryDataPoint != null)
                {
                    // Holding Ctrl while choosing a status writes it to the point's unmasked
                    // status instead, but only when the point has an unmasked value.
                    if (KeyboardHelper.IsCtrlDown && m_audiometryDataPoint.HaveUnmasked)
                        m_audiometryDataPoint.UnmaskedStatus = m_status;
                    else 
                        m_audiometryDataPoint.Status = m_status;
                }

                OnPropertyChanged();
            }
        }

        public int Frequency => m_frequency;

        public int? Level
        {
            get => m_level;
            set
            {
                if (value == m_level) return;
                // Entering a level with no status yet marks the response as heard so the new
                // point has a status.
                if (value.HasValue && m_status == AudStatus.Undefined)
                    Status = AudStatus.Heard;
                m_level = value;

                // Clearing the level deletes the point. It is detached before removal, so the
                // collection's Remove event no longer matches the tracked point and does not pick
                // another point at this frequency.
                if (!m_level.HasValue)
                {
                    if (m_audiometryDataPoint != null)
                    {
                        var removedPoint = m_audiometryDataPoint;
                        AudiometryDataPoint = null;
                        m_audiometryCurveData.Remove(removedPoint);
                    }
                }
                else
                {
                    // Levels are clamped to -10..120 before they reach the point, so 150 becomes
                    // 120 and -15 becomes -10; at this step m_level still holds the typed value.
                    var level = Math.Max(-10, Math.Min(120, m_level.Value));
                    if (m_audiometryDataPoint == null)
                    {
                        var dataPoint = new AudiometryDataPoint
                                        {
                                            Frequency = m_frequency,
                                            Level = level,
                                            MaskingLevel = m_maskingLevel == null ?
                                                            m_maskingLevel :
                                                            Math.Max(-10, Math.Min(120, m_maskingLevel.Value)),

                                            Status = m_status
                                        };
                        // Tracking the point before adding it lets the setter copy the clamped
                        // values back, so a typed 150 ends as a Level of 120. It also means the
                        // Add handler already finds a point being tracked.
                        AudiometryDataPoint = dataPoint;
                        m_audiometryCurveData.Add(m_audiometryDataPoint);
                    }
                    else
                        m_audiometryDataPoint.Level = level;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The unmasked level is passed to the point without clamping.
        /// </summary>
        public int? UnmaskedLevel
        {
            get => m_unmaskedLevel;
            set
            {
                if (value == m_unmaskedLevel) return;
                m_unmaskedLevel = value;
                if (m_audiometryDataPoint != null)
                    m_audiometryDataPoint.UnmaskedLevel = m_unmaskedLevel;
                OnPropertyChanged();
                // Clearing the unmasked level also clears the point's unmasked status, after the
                // change notification has been raised.
                if (m_unmaskedLevel == null && m_audiometryDataPoint != null) 
                    m_audiometryDataPoint.UnmaskedStatus = null;
            }
        }

        public int? MaskingLevel
        {
            get => m_maskingLevel;
            set
            {
                if (value == m_maskingLevel) return;
                m_maskingLevel = value;

                // Unlike Level, the clamped value is stored in the field itself, so 130 is kept as
                // 120.
                if (m_maskingLevel != null)
                    m_maskingLevel = Math.Max(-10, Math.Min(120, m_maskingLevel.Value));

                if (m_audiometryDataPoint != null)
                {
                    m_audiometryDataPoint.MaskingLevel = m_maskingLevel;
                    // Removing masking from a point also clears its unmasked level, and through
                    // that setter its unmasked status.
                    if (m_maskingLevel == null)
                        UnmaskedLevel = null;
                }

                OnPropertyChanged();
            }
        }

        public List<AudStatus> Statuses => m_statuses;

        /// <summary>
        /// Switching the tracked point moves the PropertyChanged subscription from the old point to
        /// the new one. It then pushes the new point's values through the public setters, which
        /// raise change notifications. Setting null only unsubscribes and leaves the editor's
        /// fields unchanged.
        /// </summary>
        private AudiometryDataPoint AudiometryDataPoint
        {
            get => m_audiometryDataPoint;
            set
            {
                if (m_audiometryDataPoint == value) return;
                if (m_audiometryDataPoint != null)
                    m_audiometryDataPoint.PropertyChanged -= OnAudiometryDataPointPropertyChanged;
                m_audiometryDataPoint = value;
                if (m_audiometryDataPoint != null)
                {
                    Status = m_audiometryDataPoint.Status;
                    Level = (int?)m_audiometryDataPoint.Level;
                    MaskingLevel = (int?) m_audiometryDataPoint.MaskingLevel;
                    UnmaskedLevel = (int?) m_audiometryDataPoint.UnmaskedLevel;
                    m_audiometryDataPoint.PropertyChanged += OnAudiometryDataPointPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Mirrors level, masking-level and status changes made to the tracked point elsewhere;
        /// other property names, including the unmasked level, are ignored. Equal values stop at
        /// the setters' equality checks, so echoes of the editor's own writes end there.
        /// </summary>
        private void OnAudiometryDataPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(AudiometryDataPoint.Level):
                    Level = (int?) m_audiometryDataPoint.Level;
                    break;

                case nameof(AudiometryDataPoint.MaskingLevel):
                    MaskingLevel = (int?) m_audiometryDataPoint.MaskingLevel;
                    break;

                case nameof(AudiometryDataPoint.Status):
                    Status = m_audiometryDataPoint.Status;
                    break;
            }
        }
    }
}
