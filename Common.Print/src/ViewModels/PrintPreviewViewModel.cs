/*
 * Drives a paged print preview dialog on top of a PrintDocumentPaginator, where one page index
 * selects which page's visual is shown. The previous/next commands, the PreviewPageIndex setter,
 * showing or hiding the dialog and a paper change all reach UpdatePageIndex. UpdatePageIndex
 * fetches that page from the paginator, publishes its visual and refreshes the enabled state of
 * both commands. Changing the paper name edits the paginator's current template in place and
 * restarts the preview at page zero.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using Common.Icons;
using Common.Localization.Properties;
using Common.Print.Model;
using Common.Print.Views;

using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Print.ViewModels
{
	/// <summary>
	/// Dialog ViewModel that shows a page by page preview of a print document.
	/// </summary>
	public class PrintPreviewViewModel : BaseDialogViewModel
	{
		#region Fields

		private int m_previewPageIndex;
		private Visual m_selectedPrintPreviewPage;
		private PrintDocumentPaginator m_documentPaginator;

		#endregion

		#region Constructor

		public PrintPreviewViewModel(PrintDocumentPaginator documentPaginator, bool isEditing = false)
		{
			DocumentPaginator = documentPaginator;

			// Previous is enabled only above index 0 and Next only below the last page. With
			// PageCount 3, index 0 disables Previous and index 2 disables Next, so stepping with
			// the commands keeps the index within 0 to PageCount-1.
			PrevPreviewPageCommand = new ManualCommand(() => PreviewPageIndex--, () => m_previewPageIndex > 0, null);
			NextPreviewPageCommand = new ManualCommand(() => PreviewPageIndex++, () => m_previewPageIndex < PreviewPageCount - 1, null);

			PageSelectorAvailable = !isEditing;

			m_title = PrintModuleResources.PrintPreviewWindowTitle;
			m_icon = new PrintPreviewIcon();
			m_scrollOnOverflow = false;
		}

		#endregion

		#region Overwrittens

		protected override FrameworkElement GenerateView()
		{
			return new PrintPreviewView(this);
		}

		public override bool IsShown
		{
			set
			{
				// Both showing and hiding the dialog reset the preview to the first page, so a
				// reopened dialog starts at page zero.
				if (value == IsShown)
				{
					return;
				}

				base.IsShown = value;
				UpdatePageIndex(0);
			}
		}

		#endregion

		#region Properties

		public bool PageSelectorAvailable { get; }

		public IEnumerable<string> AvailablePaperNames => PaperSizeManager.FilteredPaperSizes.Select(s => s.Name);

		public string SelectedPaperName
		{
			get => m_documentPaginator.CurrentTemplate.PageData.PageType;
			set
			{
				if (m_documentPaginator.CurrentTemplate.PageData.PageType == value)
				{
					return;
				}

				// Writes straight into the current template's page data; the preview is then
				// reset to the first page.
				m_documentPaginator.CurrentTemplate.PageData.PageType = value;
				OnPropertyChanged(nameof(SelectedPaperName));
				// PreviewPageCount is read from the paginator, so it is re-announced for bindings
				// to read the count again after the paper change.
				OnPropertyChanged(nameof(PreviewPageCount));
				UpdatePageIndex(0);
			}
		}

		public PrintDocumentPaginator DocumentPaginator
		{
			get => m_documentPaginator;
			set => SetProperty(value, ref m_documentPaginator);
		}

		public int PreviewPageIndex
		{
			get => m_previewPageIndex;
			set
			{
				if (value == m_previewPageIndex)
				{
					return;
				}

				UpdatePageIndex(value);
			}
		}

		public ManualCommand PrevPreviewPageCommand { get; }

		public ManualCommand NextPreviewPageCommand { get; }

		public Visual SelectedPrintPreviewPage
		{
			get => m_selectedPrintPreviewPage;
			set => SetProperty(value, ref m_selectedPrintPreviewPage);
		}

		public int PreviewPageCount => DocumentPaginator.PageCount;

		public Command PrintCommand { get; set; }

		#endregion

		#region Privates

		private void UpdatePageIndex(int value)
		{
			// The backing field is set before the commands are updated below, so their can-execute
			// checks see the new index.
			m_previewPageIndex = value;

			DocumentPage page = DocumentPaginator.GetPage(value);
			SelectedPrintPreviewPage = page.Visual;

			// Both commands are updated after every page change, so the previous/next buttons
			// follow the new position.
			PrevPreviewPageCommand.Update();
			NextPreviewPageCommand.Update();

			OnPropertyChanged(nameof(PreviewPageIndex));
		}

		#endregion
	}
}
