/*
 * Holds page visuals in list order; Insert puts one at an index, shifting later pages, and makes
 * it current.
 */
using Common.Print.Data.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Common.Print.ViewModels
{
    public class PrintPage
    {
        private readonly System.Collections.Generic.List<UIElement> m_documentPages = new System.Collections.Generic.List<UIElement>();

        public int CurrentPageNumber { get; set; }
        /// <summary>
        /// Nothing bounds CurrentPageNumber, so an index outside 0 to PageCount-1 throws here.
        /// </summary>
        public UIElement Visual => m_documentPages[CurrentPageNumber];
        public int PageCount => m_documentPages.Count;

        public void Insert(UIElement visual, int pageNumber)
        {
            m_documentPages.Insert(pageNumber, visual);
            CurrentPageNumber = pageNumber;
        }
    }
}
