/*
 * Holds a template's page setup (paper type, orientation, margins and a design size) and raises
 * change notifications. With opt-in serialization only JsonProperty members are written, so
 * DesignPageSize, PageMargin and PageOrientation are saved but PageType is not. Sizes come from
 * PaperSizeManager, keyed by paper type and optionally orientation.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.Print.Model;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Print.Data
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PageData : SimpleBaseViewModel
    {
        public PageData()
        {
            // The field is set directly, so construction raises no change notification, and
            // DesignPageSize then takes the paper size without an orientation.
            m_pageType = DefaultPageType;

            DesignPageSize = PaperSizeManager.GetSize(PageType);
        }

        public static string DefaultPageType
        {
            get
            {
                // A configured paper type is used only if PaperSizeManager knows it; a missing
                // setting or an unknown name falls back to its DefaultPaperSize.
                var type = SuiteProps.GetSetting<Common.Config.Suite.PrintSettings>()?.DefaultPaperType;

                if (type != null && PaperSizeManager.Contains(type))
                    return type;

                return PaperSizeManager.DefaultPaperSize;
            }
        }

        [JsonProperty()]
        public Size DesignPageSize { get; set; }
        
        public string PageType
        {
            get { return m_pageType; }
            set
            {
                // SetProperty returns true only on a real change, so PageSize is announced and
                // DesignPageSize updated, with the current orientation, only then.
                if (SetProperty(value, ref m_pageType))
                {
                    OnPropertyChanged("PageSize");

                    DesignPageSize = PageSize;
                }
            }
        }

        public Size PageSize
        {
            get { return PaperSizeManager.GetSize(PageType, PageOrientation); }
        }

        public Size GetWorkAreaSize(Size? pageSize = null, Thickness? margin = null)
        {
            // Each passed value overrides its part; e.g. an 800x1000 page with 24 on every side
            // gives 752x952. Margins wider than the page give a negative size, which the WPF Size
            // constructor rejects.
            var horzMargin = (margin?.Left ?? PageMargin.Left) + (margin?.Right ?? PageMargin.Right);
            var vertMargin = (margin?.Top ?? PageMargin.Top) + (margin?.Bottom ?? PageMargin.Bottom);
            return new Size((pageSize?.Width ?? PageSize.Width) - horzMargin, (pageSize?.Height ?? PageSize.Height) - vertMargin);
        }

        private Size? m_pageContentSize;

        public Size? PageContentSize
        {
            get
            {
                return m_pageContentSize;
            }
            set { SetProperty(value, ref m_pageContentSize); }
        }

        /// <summary>
        /// Computed once at type initialization from the current culture; metric regions get the
        /// first value, others 24.
        /// </summary>
        public static readonly Thickness DefaultPageMargin = new RegionInfo(CultureInfo.CurrentCulture.Name).IsMetric 
            ? new Thickness(18.897637795275593) : new Thickness(24);

        private Thickness m_pageMargin = DefaultPageMargin;
        private string m_pageType;
        private Orientation m_pageOrientation = Orientation.Vertical;

        [JsonProperty()]
        public Thickness PageMargin
        {
            get { return m_pageMargin; }
            set { SetProperty(value, ref m_pageMargin); }
        }

        [JsonProperty()]
        public Orientation PageOrientation
        {
            get { return m_pageOrientation; }
            set { SetProperty(value, ref m_pageOrientation); }
        }

        public override object Clone()
        {
            var clone = new PageData();

            clone.PageMargin = PageMargin;
            clone.PageOrientation = PageOrientation;
            clone.DesignPageSize = DesignPageSize;
            clone.PageContentSize = PageContentSize;

            return clone;
        }

        [System.Runtime.Serialization.OnSerializing()]
        internal void OnSerializing(System.Runtime.Serialization.StreamingContext context)
        {
            // Before writing, DesignPageSize is reset to the orientation-free size of the paper
            // type.
            DesignPageSize = PaperSizeManager.GetSize(PageType);
        }
    }
}
