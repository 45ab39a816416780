using System.Collections.Generic;
using System.Windows;

namespace Common.Print.Model
{
    public class PrintPage
    {
        /// <summary>
        /// This collection holds the UIElements of the document pages
        /// that have been generated so far - for when previewing the
        /// first few pages before the entire document has been generated.
        /// </summary>
        private readonly List<UIElement> m_documentPages = new List<UIElement>();

        /// <summary>
        /// Index lookup throws when CurrentPageNumber is outside the inserted pages.
        /// </summary>
        public UIElement Visual => m_documentPages[CurrentPageNumber];

        public int PageCount => m_documentPages.Count;

        public int CurrentPageNumber { get; set; }

        public void Insert(UIElement visual, int pageNumber)
        {
            m_documentPages.Insert(pageNumber, visual);
            // Inserting makes the new page current.
            CurrentPageNumber = pageNumber;
        }
    }
}
