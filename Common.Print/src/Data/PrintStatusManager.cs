using Seldavex.MvvmTools.Helpers.Implementations;
using System;

namespace Common.Print.Data
{
    /// <summary>
    /// PrintStatusManager class that holds the state of the Print system layout including
    /// normal states, hover states, active states
    /// </summary>
    public class PrintStatusManager : SimpleBaseViewModel
    {
        #region Private Members

        /// <summary>
        /// Shared instance that UpdateHoverType reads. It is only replaced through Current or
        /// Initialize.
        /// </summary>
        private static PrintStatusManager m_currentInstance;
        private double m_yCoordinate;
        private double m_xCoordinate;
        private double m_width;
        private double m_height;
        private string m_itemName = string.Empty;
        private string m_activePage = string.Empty;
        private bool m_isItemGrabbing;
        private bool m_isItemPage;
        private bool m_isItemCell;
        private HoverTypes m_hoverType;

        #endregion Private Members

        #region Public Enums

        /// <summary>
        /// HoverTypes enum to describe the different types of Hover
        /// </summary>
        public enum HoverTypes
        {
            None, // Not defined
            OverPage, // Over a Page
            OverCell, // Over a Cell
            CellGrab // Clicking on a Cell, grabbing the Cell
        }

        #endregion Public Enums

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public PrintStatusManager()
        {
            // The hover type is recomputed from the flag properties whenever one of them raises
            // PropertyChanged.
            PropertyChanged += Current_PropertyChanged;
            // During Initialize, Current is still the previous instance (or null) at this point,
            // so the starting HoverType comes from that instance's flags, or None.
            UpdateHoverType();
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Static current property to hold the instance of the Print Status Manager
        /// </summary>
        public static PrintStatusManager Current
        {
            get { return m_currentInstance; }

            set
            {
                m_currentInstance = value;
            }
        }

        /// <summary>
        /// Creates a new Print Status Manager and sets it as the current instance
        /// </summary>
        /// <returns>The new current instance</returns>
        public static PrintStatusManager Initialize()
        {
            // Current is assigned only after construction, so the constructor's first hover update
            // never sees this new instance.
            PrintStatusManager manager = new PrintStatusManager();
            Current = manager;
            return manager;
        }

        /// <summary>
        /// Check if the Print Status Manager view model has been initialized
        /// </summary>
        public static bool IsInitialized
        {
            // False until Initialize runs or Current is assigned directly.
            get { return Current != null; }
        }

        /// <summary>
        /// Property for if a Item (Cell) is being currently Clicked
        /// </summary>
        public bool IsItemGrabbing
        {
            get { return m_isItemGrabbing; }
            set
            {
                // IsItemGrabbing, IsItemPage and IsItemCell all feed HoverType through
                // Current_PropertyChanged.
                SetProperty(value, ref m_isItemGrabbing, nameof(IsItemGrabbing));
            }
        }

        /// <summary>
        /// Property for if the Print Page is the Item being currently interacted with
        /// </summary>
        public bool IsItemPage
        {
            get { return m_isItemPage; }
            set { SetProperty(value, ref m_isItemPage, nameof(IsItemPage)); }
        }

        /// <summary>
        /// Property for if the Item (Cell) is being interacted with
        /// </summary>
        public bool IsItemCell
        {
            get { return m_isItemCell; }
            set
            {
                SetProperty(value, ref m_isItemCell, nameof(IsItemCell));
            }
        }

        /// <summary>
        /// X Coordinate for the Item being interacted with
        /// </summary>
        public double XCoordinate
        {
            get { return m_xCoordinate; }
            set
            {
                SetProperty(value, ref m_xCoordinate, nameof(XCoordinate));
            }
        }

        /// <summary>
        /// Width for the Item being interacted with
        /// </summary>
        public double Width
        {
            get { return m_width; }
            set
            {
                SetProperty(value, ref m_width, nameof(Width));
            }
        }

        /// <summary>
        /// Height for the Item being interacted with
        /// </summary>
        public double Height
        {
            get { return m_height; }
            set
            {
                SetProperty(value, ref m_height, nameof(Height));
            }
        }

        /// <summary>
        /// Y Coordinate for the Item being interacted with
        /// </summary>
        public double YCoordinate
        {
            get { return m_yCoordinate; }
            set
            {
                SetProperty(value, ref m_yCoordinate, nameof(YCoordinate));
            }
        }

        /// <summary>
        /// Name for the Item being interacted with, such as CEW or UCVA etc.
        /// </summary>
        public string SelectedItemName
        {
            get
            { return m_itemName; }
            set { SetProperty(value, ref m_itemName, nameof(SelectedItemName)); }
        }

        /// <summary>
        /// Name of the active page
        /// </summary>
        public string ActivePage
        {
            get
            { return m_activePage; }
            set { SetProperty(value, ref m_activePage, nameof(ActivePage)); }
        }

        /// <summary>
        /// Hover type for the Item being interacted with
        /// </summary>
        public HoverTypes HoverType
        {
            get { return m_hoverType; }
            set { SetProperty(value, ref m_hoverType, nameof(HoverType)); }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Method to Update the Hover Type based off the different combinations of states
        /// </summary>
        private void UpdateHoverType()
        {
            // Check for the pitfall or PSM is not Defined
            if (Current != null)
            {
                // Grabbing wins over the page and cell flags: a grab yields CellGrab whatever the
                // other two flags hold.
                if (Current.IsItemGrabbing == false)
                {
                    // A cell counts only when the pointer is also over a page. IsItemCell without
                    // IsItemPage falls through to None.
                    if (Current.IsItemPage == true && Current.IsItemCell == true)
                    {
                        HoverType = HoverTypes.OverCell;
                        return;
                    }
                    else if (Current.IsItemPage == true && Current.IsItemCell == false)
                    {
                        HoverType = HoverTypes.OverPage;
                        return;
                    }
                    else
                    {
                        HoverType = HoverTypes.None;
                        return;
                    }
                }
                else
                {
                    HoverType = HoverTypes.CellGrab;
                    return;
                }
            }
            else
            {
                HoverType = HoverTypes.None;
                return;
            }
        }

        /// <summary>
        /// Current instance event handler to monitor which properties might be invoked for events
        /// </summary>
        /// <param name="sender"> Sender that called the event</param>
        /// <param name="e"> PropertyChanged event</param>
        private void Current_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the three flag properties trigger a recompute. Setting HoverType raises its own
            // change, but that name is filtered out here, so the handler does not re-enter itself.
            if (e.PropertyName == nameof(IsItemCell) || e.PropertyName == nameof(IsItemPage) || e.PropertyName == nameof(IsItemGrabbing))
            {
                UpdateHoverType();
            }
        }

        #endregion Private Methods
    }
}
