using System.Collections.Generic;
using System.Linq;
using Common.Data.Vo;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data.Enums;
using Common.Print.ViewModels.Standard;
using Common.Print.Views.Vo;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;

namespace Common.Print.ViewModels.Vo
{
    /// <summary>
    /// Viewmodel for printing all available VO frames
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class VoPrintMultipleElementViewModel : PrintElementViewModel
    {
        #region Fields
        private VoPrintMultipleElementView m_printMultipleVoElementView;
        private List<ISession> m_voSessions;
        private List<VoPrintImage> m_voSelectedImages = new List<VoPrintImage>();
        /// <summary>
        /// This is the default image size. It is serialized, so a saved layout overrides it.
        /// </summary>
        private int m_imageSize = 170;

        #endregion

        #region Constructor

        public VoPrintMultipleElementViewModel()
        {
            Name = PrintModuleResources.VOAllImagesHeader;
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

            m_printMultipleVoElementView = new VoPrintMultipleElementView(this) { MinHeight = 200, MinWidth = 200 };
            Content = m_printMultipleVoElementView;
            // The images are collected after the view is created, and also whenever Sessions is
            // assigned.
            GetAllSelectedImages();
            if (Content != null)
            {
                if (!printing)
                {
                    SettingsView = new VoPrintMultipleElementSettingsView(this);
                }
                return true;
            }
            return false;
        }

        #endregion
        
        #region Private Methods

        /// <summary>
        /// Adds the image.
        /// </summary>
        /// <param name="image">The image.</param>
        private void AddImage(VoDataImage image)
        {
            // Images without data are skipped, so the list may hold fewer entries than the query
            // matched.
            if (image.HasData)
            {
                // Images are added to the list itself, which raises no change notification. The
                // view only sees the new contents when it reads VoSelectedImages again.
                VoSelectedImages.Add(new VoPrintImage(image));
            }
        }

        /// <summary>
        /// Gets all selected images for both earsides. If none are selected, all images of the latest session of each earside are returned.
        /// </summary>
        private void GetAllSelectedImages()
        {
            // The list is cleared even when no VO sessions exist, so a null Sessions leaves the
            // element empty.
            m_voSelectedImages.Clear();
            if (m_voSessions != null)
            {
                foreach (var session in m_voSessions)
                {
                    // Selected images are gathered from every VO session of both ears, newest
                    // first within each session. Across sessions they keep the order of the
                    // session list.
                    if (((VoDataSet)session?.FirstOrDefault())?.Where(x => x.IsSelected)
                        .OrderByDescending(x => x.Created) is { } images
                        && images.Any())
                    {
                        foreach (var image in images)
                        {
                            AddImage(image);
                        }
                    }
                }

                // The fallback runs only when no selected image with data was found in any
                // session.
                if (!VoSelectedImages.Any())
                {
                    var images = new List<VoDataImage>();

                    // This takes the most recent left-ear session by CreationDate, using the first
                    // data set in it as its VO images. The right ear is picked the same way.
                    var lefts = (VoDataSet)m_voSessions.OrderByDescending(s => s.CreationDate).FirstOrDefault(s => s.Earside.IsLeft())
                        ?.FirstOrDefault();

                    if (lefts != null && lefts.Any())
                    {
                        images.AddRange(lefts);
                    }

                    var rights = (VoDataSet)m_voSessions.OrderByDescending(s => s.CreationDate).FirstOrDefault(s => s.Earside.IsRight())
                        ?.FirstOrDefault();

                    if (rights != null && rights.Any())
                    {
                        images.AddRange(rights);
                    }

                    // Images from both ears are merged into one list, newest first, so the left
                    // and right images are interleaved by time.
                    foreach (var image in images.OrderByDescending(x => x.Created))
                    {
                        AddImage(image);
                    }
                }
            }
        }

        #endregion

        #region Public Properties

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
                // Non-VO sessions are filtered out once here. The image list is then rebuilt right
                // away, so the view reflects the new sessions.
                m_voSessions = Sessions?.Where(n => n.ModuleId == ModuleId.Vo).ToList();
                GetAllSelectedImages();
            }
        }
        
        /// <summary>
        /// Gets or sets the vo selected images.
        /// </summary>
        /// <value>
        /// The vo selected images.
        /// </value>
        [CloneIgnore]
        public List<VoPrintImage> VoSelectedImages
        {
            get => m_voSelectedImages;
            set => SetProperty(value, ref m_voSelectedImages);
        }

        /// <summary>
        /// Gets or sets the size of the image.
        /// </summary>
        /// <value>
        /// The size of the image.
        /// </value>
        [JsonProperty]
        public int ImageSize
        {
            get => m_imageSize;
            set => SetProperty(value, ref m_imageSize);
        }

        #endregion
    }
}
