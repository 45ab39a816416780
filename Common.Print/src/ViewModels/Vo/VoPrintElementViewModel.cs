using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Common.Data.Vo;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Standard;
using Common.Print.Views.Vo;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;

namespace Common.Print.ViewModels.Vo
{
    /// <summary>
    /// Viewmodel for a VO print element.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class VoPrintElementViewModel : PrintElementEarsideViewModel
    {
        #region Backing Fields

        private Image m_image;
        private VoPrintElementView m_printVOElementView;
        private string m_comments;
        private string m_aiComments;
        private BitmapImage m_bitmapImage;
        private VoDataType m_type = VoDataType.SingleFrame;
        /// <remarks>0 - Left, 1 - Right</remarks>
        private readonly ISession[] m_voSession = new ISession[2];

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VoPrintElementViewModel"/> class.
        /// </summary>
        public VoPrintElementViewModel()
        {
            m_earside = Earside.Left;
            m_image = new Image { MinHeight = 100, MinWidth = 100 };
            Name = PrintModuleResources.VOImageHeader;
            GroupId = PrintElementGroupId.Vo;
        }

        #endregion

        #region Overrides of PrintElementViewModel

        /// <summary>
        /// Loads this instance.
        /// </summary>
        public override bool Load(bool printing)
        {
            base.Load(printing);

            // The Image is rebuilt on every Load, so the source set by UpdateImage below lands on
            // the new instance. Setting it before this line would be lost.
            m_image = new Image { MinHeight = 100, MinWidth = 100 };
            m_printVOElementView = new VoPrintElementView(this) { MinHeight = 200, MinWidth = 200 };
            Content = m_printVOElementView;

            UpdateImage();

            m_image.Stretch = System.Windows.Media.Stretch.Uniform;
            m_image.SizeChanged += OnImageSizeChanged;
            if (!printing)
            {
                SettingsView = new PrintElmentVoSettingsView(this);
            }
            return true;
        }

        /// <summary>
        /// Invoked after <see cref="PrintElementEarsideViewModel.Earside"/> has been changed.
        /// </summary>
        protected override void OnEarsideChanged() => UpdateImage();

        #endregion

        #region

        /// <summary>
        /// Gets or sets the sessions. If null is passed, <see cref="SessionsAvailable"/> is checked and at least on is required to print this element.
        /// </summary>
        /// <value>
        /// The sessions.
        /// </value>
        [CloneIgnore]
        public override IList<ISession> Sessions
        {
            get => base.Sessions;
            set
            {
                base.Sessions = value;
                if (Sessions != null)
                {
                    // Only the first VO session per ear is used; later sessions for the same ear
                    // are ignored here.
                    m_voSession[0] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Vo && n.Earside == Earside.Left);
                    m_voSession[1] = Sessions.FirstOrDefault(n => n.ModuleId == ModuleId.Vo && n.Earside == Earside.Right);
                }
                else
                {
                    // Both slots are cleared so a later earside change cannot show an image from a
                    // session list that has been replaced.
                    m_voSession[0] = m_voSession[1] = null;
                }
                UpdateImage();
            }
        }

        /// <summary>
        /// Gets or sets the type of the VO image.
        /// </summary>
        /// <value>
        /// The VO image type shown by this element.
        /// </value>
        [JsonProperty]
        public VoDataType VOType
        {
            get => m_type;
            set
            {
                // The early return skips a reload and a property notification when the type has
                // not changed.
                if (m_type == value) return;
                m_type = value;
                UpdateImage();
                OnPropertyChanged(nameof(VOType));
            }
        }

        /// <summary>
        /// Provides a list of all available images for the current session and earside. The list of images is empty when there are none but it is never null.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<BitmapImage> AvailableImages { get; }
            = new System.Collections.ObjectModel.ObservableCollection<BitmapImage>();

        #endregion

        #region Public Properties

        public string Comments
        {
            get => m_comments;
            set => SetProperty(value, ref m_comments);
        }

        public string AIComments
        {
            get => m_aiComments;
            set => SetProperty(value, ref m_aiComments);
        }

        public BitmapImage Bitmap
        {
            get => m_bitmapImage;
            set => SetProperty(value, ref m_bitmapImage);
        }
        #endregion

        #region Private Events

        /// <summary>
        /// Called when [image size changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="sizeChangedEventArgs">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnImageSizeChanged(object sender, System.Windows.SizeChangedEventArgs sizeChangedEventArgs)
        {
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Updates the image.
        /// </summary>
        private void UpdateImage()
        {
            // The session slot follows the earside: index 0 holds the left ear, 1 the right. If
            // the earside is not a single side it falls back to Left, so a combined earside shows
            // the left image.
            var session = m_voSession[m_earside.SingleOrDefault(Earside.Left).Index()];
            if (session == null)
            {
                // With no session for this ear the previous image, comments and bitmap are cleared.
                m_image.Source = null;
                Comments = null;
                AIComments = null;
                Bitmap = null;
                return;
            }

            // The first choice is the newest selected image of the chosen VO type. If there is
            // none, it falls back to the newest selected image of any type, and then to the newest
            // image of the chosen type even if unselected.
            var images = ((VoDataSet)session?.FirstOrDefault())?.Where(x => x.VOType == m_type && x.IsSelected).OrderByDescending(x => x.Created);

            // The query is lazy, so each Count() call re-runs the filter and sort over the data
            // set.
            if (images == null || images.Count() == 0)
            {
                images = ((VoDataSet)(session != null ? session?.FirstOrDefault() : null))?
                    .Where(x => x.IsSelected).OrderByDescending(x => x.Created);
            }

            if (images == null || images.Count() == 0)
            {
                images = ((VoDataSet)(session != null ? session?.FirstOrDefault() : null))?.Where(x => x.VOType == m_type).OrderByDescending(x => x.Created);
            }

            VoDataImage image = images?.FirstOrDefault();

            // An image record without bytes is treated like no image at all, so all shown fields
            // are cleared together. This keeps the comments from describing a picture that is not
            // on screen.
            if (image?.Image != null)
            {
                Comments = image.Description;
                AIComments = image.AIResponse;
                BitmapImage bitmap = BitmapHelper.BytesToBitmapImage(image.Image);

                m_image.Source = bitmap;
                Bitmap = bitmap;
            }
            else
            {
                m_image.Source = null;
                Comments = null;
                AIComments = null;
                Bitmap = null;
            }
        }
        /// <summary>
        /// Creates a copy of this <see cref="VoPrintElementViewModel"/>.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The clone shares the Content, SettingsView and View instances with the original
            // rather than building its own.
            var elementViewModel = new VoPrintElementViewModel { Content = Content };

            elementViewModel.HasUnsavedData = HasUnsavedData;
            // Sessions is set before Earside and VOType. Those setters call UpdateImage, and it
            // returns early while no session is set.
            elementViewModel.Sessions = Sessions;
            elementViewModel.Client = Client;
            elementViewModel.User = User;
            elementViewModel.MinWidth = MinWidth;
            elementViewModel.MinHeight = MinHeight;
            elementViewModel.SettingsView = SettingsView;
            elementViewModel.View = View;
            elementViewModel.GroupId = GroupId;
            elementViewModel.Name = Name;
            elementViewModel.Earside = m_earside;
            elementViewModel.VOType = m_type;

            return elementViewModel;
        }

        #endregion
    }

    /// <summary>
    /// Image representing VoPrintImages for <see cref="VoPrintElementViewModel"/>
    /// </summary>
    public class VoPrintImage
    {
        private BitmapImage m_bitmapImage;

        /// <summary>
        /// Initializes a new instance of the <see cref="VoPrintImage"/> class.
        /// </summary>
        /// <param name="img">The image.</param>
        public VoPrintImage(VoDataImage img)
        {
            Image = img;
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public VoDataImage Image { get; }

        /// <summary>
        /// Gets the bitmap image.
        /// </summary>
        /// <value>
        /// The bitmap image.
        /// </value>
        public BitmapImage BitmapImage => m_bitmapImage ?? (m_bitmapImage = BitmapHelper.BytesToBitmapImage(Image.Image));
    }
}
