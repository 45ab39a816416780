using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Common.Print.ViewModels.Structure;
using Common.Print.Views.Structure;

namespace Common.Print.Model
{
    public class PrintDocumentPaginator : DocumentPaginator
    {
        private readonly PrintPage m_document;
        private int m_pageCount;
        private Size m_pageSize;
        private PrintTemplateVM m_currentTemplate;

        public PrintDocumentPaginator()
        {
            m_document = new PrintPage();
        }

        public override bool IsPageCountValid => m_pageCount > 0;
        public override int PageCount => m_pageCount;
        public override Size PageSize
        {
            get
            {
                return m_pageSize;
            }
            set
            {
                if (m_pageSize != value)
                {
                    m_pageSize = value;
                }
            }
        }

        public override IDocumentPaginatorSource Source => null;

        /// <summary>
        /// Lays out the requested page at the full page size before handing it to the print path.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            // GetPage changes the shared current page, so calls are serialised on this instance.
            lock (this)
            {
                m_document.CurrentPageNumber = pageNumber;
                m_document.Visual.Measure(PageSize);
                m_document.Visual.Arrange(new Rect(new Point(), PageSize));
                m_document.Visual.UpdateLayout();

                // Waiting at ContextIdle lets pending layout and rendering finish before the
                // visual is captured.
                Application.Current.Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.ContextIdle, null);

                //NOTE: We feed Rect.Empty as the bleed and content boxes to indicate
                //      that they have not yet been implemented. At some point these
                //      could be used, with the bleed box indicating clipping to the
                //      physical page and the content box indicating the area exclusive
                //      of headers and footers. (This is all conjecture though.)
                return new DocumentPage(m_document.Visual as Visual, PageSize, Rect.Empty, Rect.Empty);
            }
        }

        internal UIElement Visual => m_document?.Visual as UIElement;

        /// <summary>
        /// A null template returns the document unchanged and leaves the page count as it was.
        /// </summary>
        public PrintPage CreateDocument(PrintTemplateVM printTemplate)
        {
            if (printTemplate != null)
            {
                m_currentTemplate = printTemplate;
                PageSize = printTemplate.PageData.PageSize;
                // The page count comes from the template pages, not the number of visuals
                // inserted.
                m_pageCount = printTemplate.Pages.Count;
                foreach (PrintPageLayoutVM elementLayoutVM in printTemplate.Pages)
                {
                    UIElement element = new PrintPageLayoutControl(elementLayoutVM, true);

                    // Page numbers start at 1 and are stored at index minus one, so pages must be
                    // inserted in an order whose indexes stay within the list.
                    m_document.Insert(element, elementLayoutVM.PageNumber - 1);
                }
            }
            return m_document;
        }

        public PrintTemplateVM CurrentTemplate => m_currentTemplate;
    }
}
