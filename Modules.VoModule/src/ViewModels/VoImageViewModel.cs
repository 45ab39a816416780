/*
 * Wraps one captured VoDataImage for display and keeps its caption, its side-coloured border and
 * its AI status text in step with the data object. It listens to the image's PropertyChanged
 * events. An ear-side change moves the image between the owning test's left and right data sets
 * and reselects it. A type change recolours the border and refreshes the caption. Dispose removes
 * that handler, so the data image no longer calls back into a dropped instance.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Common.Data.Vo;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.ComponentModel;
using System.Linq;

namespace Modules.VoModule.ViewModels
{
    public class VoImageViewModel : BaseViewModel, IDisposable
    {
        private readonly VoDataImage m_dataImage;
        private System.Windows.Controls.Image m_image;
        private readonly VoTestViewModel m_voTestViewModel;
        private Brush m_borderBrush;
        private AIDataStatus m_aiDataStatus;

        public VoImageViewModel(VoDataImage dataImage, VoTestViewModel voTestViewModel)
        {
            m_dataImage = dataImage;
            // The status starts as Available only when the image already carries a non-empty AI
            // response; nothing here updates it when the response changes later.
            m_aiDataStatus = string.IsNullOrEmpty(dataImage.AIResponse) ? AIDataStatus.NotAvailable : AIDataStatus.Available;
            m_dataImage.PropertyChanged += OnDataImagePropertyChanged;
            m_voTestViewModel = voTestViewModel;

            // Sets the first border colour; the border is recoloured again on ear-side and type
            // changes.
            UpdateBorderBrush();
        }

        private void OnDataImagePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch(args.PropertyName)
            {
                case nameof(VoDataImage.Earside):
                    // Returns instead of falling through because UpdateEarside already raises
                    // ImageText and recolours the border.
                    UpdateEarside();
                    return;

                case nameof(VoDataImage.VOType):
                    UpdateBorderBrush();
                    OnPropertyChanged(nameof(ImageText));
                    break;
            }
        }

        /// <summary>
        /// Ear types use blue for Left and red for any other side, including Undefined; Portrait is
        /// green. Any other type leaves the previous brush unchanged, which is null on a new
        /// instance.
        /// </summary>
        private void UpdateBorderBrush()
        {
            switch(m_dataImage.VOType)
            {
                case VoDataType.InsideEar:
                case VoDataType.HearingAid:
                    BorderBrush = Earside == Earside.Left ? Brushes.Blue : Brushes.Red;
                    break;
                case VoDataType.Portrait:
                    BorderBrush = Brushes.Green;
                    break;
            }
        }

        public VoDataImage DataImage => m_dataImage;

        public VoTestViewModel VoTestViewModel => m_voTestViewModel;

        private void UpdateEarside()
        {
            // Moves the image from the opposite side's data set to its current side's set. If
            // Remove finds nothing there, no move or reselection happens, but the notifications
            // below still fire.
            if (m_voTestViewModel.GetVoDataSet(m_dataImage.Earside.Opposite()).Remove(m_dataImage))
            {
                m_voTestViewModel.GetVoDataSet(m_dataImage.Earside).Add(m_dataImage);
                // Reselects the view model in the test's Images list that wraps this data image;
                // First throws if none does.
                m_voTestViewModel.SelectedImage = m_voTestViewModel.Images.First(n => n.DataImage == m_dataImage);
            }

            OnPropertyChanged(nameof(Earside));
            OnPropertyChanged(nameof(ImageText));
            UpdateBorderBrush();
        }

        public Earside Earside
        {
            get => m_dataImage.Earside;
            set
            {
                // Skipping an equal value avoids moving the image and raising notifications
                // needlessly.
                if(value == m_dataImage.Earside)
                {
                    return;
                }

                m_dataImage.Earside = value;
                UpdateEarside();
            }
        }

        public Image Image
        {
            get
            {
                if(m_image == null)
                {
                    // Decoded from the stored bytes on first access and cached, so later changes
                    // to the bytes are not shown.
                    m_image = BitmapHelper.BytesToControlImage(m_dataImage.Image);
                }

                return m_image;
            }
        }

        public string ImageText
        {
            get
            {
                if(m_dataImage == null)
                {
                    return null;
                }

                // Example: label "A", type InsideEar, side Left gives "A", a newline, the
                // localized Ear word and ": ", the localized Left, then ", " and the creation time
                // in general short date and time format.
                string text = string.Empty;
                if(!string.IsNullOrEmpty(m_dataImage.Label))
                {
                    text = $"{m_dataImage.Label}\n";
                }

                switch(m_dataImage.VOType)
                {
                    case VoDataType.Portrait:
                        text += Resources.Portrait;
                        break;
                    case VoDataType.InsideEar:
                        text += $"{Resources.Ear}: ";
                        break;
                    case VoDataType.HearingAid:
                        text += $"{Resources.HearingAid}: ";
                        break;
                    default:
                        text += $"{SuiteProps.ResourceEnumString(m_dataImage.VOType)}: ";
                        break;
                }

                // Portrait captions carry no ear side.
                if(m_dataImage.VOType != VoDataType.Portrait)
                {
                    text += SuiteProps.ResourceEnumString(m_dataImage.Earside);
                }

                text += $", {m_dataImage.Created:g}";

                return text;
            }
        }

        public Brush BorderBrush
        {
            get => m_borderBrush;
            set => SetProperty(value, ref m_borderBrush);
        }

        public AIDataStatus AIDataStatus
        {
            get => m_aiDataStatus;
            set
            {
                // Raises AIStatusText only when the status actually changed.
                if(SetProperty(value, ref m_aiDataStatus))
                {
                    OnPropertyChanged(nameof(AIStatusText));
                }
            }
        }

        public string AIStatusText
        {
            get
            {
                // A stored AI response takes precedence; otherwise the localized name of the
                // current status is shown.
                if(!string.IsNullOrEmpty(m_dataImage?.AIResponse))
                {
                    return m_dataImage.AIResponse;
                }

                return Seldavex.MvvmTools.Converters.EnumLocalizationConverter.Convert(m_aiDataStatus);
            }
        }

        public void Dispose()
        {
            if (m_dataImage != null)
            {
                m_dataImage.PropertyChanged -= OnDataImagePropertyChanged;
            }
        }
    }
}
