/*
 * Holds a print template: its page data, its ordered pages of cells, and the operations that save,
 * rename, load and delete it in DirectoryPath. The constructor subscribes to the page data and the
 * page collection, and the private setters move those subscriptions when either object is
 * replaced. That keeps new pages parented to this template and lets page type, orientation or
 * margin changes resize pages and scale cells. Initialize must run before any resize takes effect,
 * because ResizeCells returns early until then. HasUnsavedData combines the template's own flag
 * with the flag of each page, and group ids and ear sides are gathered from the element of every
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Common.Config.Suite;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.Print.Data;
using Common.Print.Data.Enums;
using Common.Print.Model;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using PropertyChangeHelper = Seldavex.MvvmTools.Helpers.Implementations.PropertyChangeHelper;
using System.Windows.Controls;
using System.Windows;
using Size = System.Windows.Size;

namespace Common.Print.ViewModels.Structure
{
	[JsonObject(MemberSerialization.OptIn)]
	public class PrintTemplateVM : BasePrintTemplateVM
	{
		/// <summary>
		/// Last work-area size ResizeCells recorded; it serves as the reference when no explicit
		/// previous size is passed.
		/// </summary>
		private Size? m_prevPageSize;

		#region Member Variables

		private ObservableCollection<PrintPageLayoutVM> m_pages = new ObservableCollection<PrintPageLayoutVM>();

		private PageData m_pageData = new PageData();

		private bool? m_showPageNumbers;

		private bool m_initialized;

		private PrintSettings m_printSettings;

		#endregion // Member Variables

		#region Constructor

		public PrintTemplateVM()
		{
			PageData.PropertyChanged += OnPageDataPropertyChanged;
			m_pages.CollectionChanged += OnPagesCollectionChanged;
		}

		#endregion // Constructor

		#region Properties

		public PrintSettings PrintSettings => m_printSettings;

		#endregion Properties

		#region Methods

		private void OnPagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only Add and Replace set the parent template. Remove and Reset only re-raise
			// ShowPageNumbers, and Move does nothing.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Replace:
					if (e.NewItems != null)
					{
						foreach (PrintPageLayoutVM pageLayout in e.NewItems)
						{
							pageLayout.ParentTemplate = this;
						}
					}
					OnPropertyChanged(nameof(ShowPageNumbers));
					break;
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Reset:
					OnPropertyChanged(nameof(ShowPageNumbers));
					break;
			}
		}

		public event EventHandler<EventArgs> TemplateSaved;
		public event EventHandler<EventArgs> TemplateDeleted;

		public string GetFileName(string name = null)
		{
			// This passes false as the second argument to GetSafeFileName, while
			// GetOriginalFileName leaves it at its default.
			return FileHelper.GetSafeFileName(name ?? Name, false) + TemplateFileExtension;
		}

		public string GetOriginalFileName(string name = null)
		{
			return FileHelper.GetSafeFileName(name ?? OriginalName) + TemplateFileExtension;
		}

		public string GetFullPath(string name = null)
		{
			return Path.GetFullPath(Path.Combine(DirectoryPath, GetFileName(name)));
		}

		private bool IsNewNameAllowed(string name = null)
		{
			if (string.IsNullOrEmpty(name))
				name = Name;

			// A name is allowed only if it is non-empty and no file with that name already exists
			// in DirectoryPath.
			return !string.IsNullOrEmpty(name) && !File.Exists(GetFullPath(name));
		}

		#endregion

		#region Template Properties

		[JsonProperty]
		public PageData PageData
		{
			get => m_pageData;
			private set
			{
				if (m_pageData == value)
					return;

				// The handler moves from the old object to the new one, so changes to the
				// replacement still reach OnPageDataPropertyChanged and the old object no longer
				// calls back.
				if (m_pageData != null)
					m_pageData.PropertyChanged -= OnPageDataPropertyChanged;

				m_pageData = value;

				if (m_pageData != null)
					m_pageData.PropertyChanged += OnPageDataPropertyChanged;

				OnPropertyChanged();
			}
		}

		[JsonProperty]
		public ObservableCollection<PrintPageLayoutVM> Pages
		{
			get => m_pages;
			private set
			{
				if (m_pages == value)
					return;

				if (m_pages != null)
					m_pages.CollectionChanged -= OnPagesCollectionChanged;

				m_pages = value;

				if (m_pages != null)
					m_pages.CollectionChanged += OnPagesCollectionChanged;

				OnPropertyChanged();
			}
		}

		[JsonProperty]
		public bool? ShowPageNumbers
		{
			get => m_showPageNumbers;
			set => SetProperty(value, ref m_showPageNumbers);
		}

		#endregion // Template Properties

		#region Other Properties

		public override bool HasUnsavedData
		{
			get
			{
				// Any page with unsaved data makes the template unsaved; with no pages, only the
				// base flag counts.
				return base.HasUnsavedData || (m_pages?.Any(p => p.HasUnsavedData) ?? false);
			}
			set
			{
				base.HasUnsavedData = value;
				// Clearing the flag propagates to every page, but setting it to true marks only
				// the template.
				if (m_pages != null && value == false)
				{
					foreach (var page in m_pages)
						page.HasUnsavedData = value;
				}
			}
		}

		#endregion Other Properties

		#region Other methods

		public string MakeNewName(string name = null)
		{
			if (string.IsNullOrEmpty(name))
				name = Name;

			if (string.IsNullOrEmpty(name))
				name = PrintModuleResources.PrintEditorDefaultFileName;

			if (IsNewNameAllowed(name))
				return name;

			// See if the name ends with an underscore and a number
			int count = 1;
			//was there an underscore?
			var idx = name.LastIndexOf('_');
			//check if after the underscore is a number
			if (idx != -1 && int.TryParse(name.Substring(idx + 1), out int nameSuffix))
			{
				//yes there was a number, so get the name before
				name = name.Substring(0, idx);
				// For example, if Report_3 is taken, the base becomes Report and the loop tries
				// Report_4, Report_5 and so on until a name is free. Report_x has no numeric
				// suffix and starts at Report_x_1.
				count = nameSuffix + 1;
			}

			// Name already exists. Generate a new file name and try again.
			string newName;
			do
			{
				newName = $"{name}_{count++}";
			} while (!IsNewNameAllowed(newName));

			return newName;
		}

		public bool Save(bool force = false)
		{
			// Without force, the template is saved only when something is unsaved. TemplateSaved
			// fires only after a successful save, and this method does not clear HasUnsavedData.
			if (force || HasUnsavedData)
			{
				if (PrintSerializer.Save(this))
				{
					TemplateSaved?.Invoke(this, EventArgs.Empty);
					return true;
				}
			}
			return false;
		}

		public bool SaveNew(string name = null)
		{
			bool isRename = false;
			FileHelper.CreateDirectory(DirectoryPath);
			//check if we renaming the file name (so only when opend exsiting and change name)
			//the original exist?
			string previousNameLoadedInUi = null;
			// The current name is recorded only when a file with that name already exists.
			if (File.Exists(GetFullPath()))
			{
				//is that file loaded? (original template name
				previousNameLoadedInUi = Name;
			}

			// Check file name and rename if necessary
			if (string.IsNullOrEmpty(name))
				name = MakeNewName();

			//save and rename
			if (PrintSerializer.SaveUi(name, this, DirectoryPath))
			{
				//is above a rename ('save as') to refersh the templates
				if (previousNameLoadedInUi != null && previousNameLoadedInUi == Name)
				{
					isRename = true;
				}

				if (!isRename)
					TemplateSaved?.Invoke(this, EventArgs.Empty);

				// Through the override, this also clears the flag of every page.
				HasUnsavedData = false;
				return true;
			}
			return false;
		}

		public static PrintTemplateVM Load(string fileName)
		{
			return PrintSerializer.Load(fileName, false);
		}

		public void Delete()
		{
			// Deletes the file for OriginalName, not Name, and raises TemplateDeleted only when
			// that file existed.
			if (!string.IsNullOrWhiteSpace(OriginalName))
			{
				var origFileName = FileHelper.GetSafeFileName(OriginalName) + TemplateFileExtension;
				if (File.Exists(Path.Combine(DirectoryPath, origFileName)))
				{
					File.Delete(Path.Combine(DirectoryPath, origFileName));
					TemplateDeleted?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public void ChangePageOrientation()
		{
			// Toggles between Vertical and Horizontal; if PageData raises PropertyChanged for the
			// change, OnPageDataPropertyChanged resizes the pages.
			m_pageData.PageOrientation = m_pageData.PageOrientation == Orientation.Vertical ? Orientation.Horizontal : Orientation.Vertical;
		}

		public void SetPageMargin(Thickness margin)
		{
			if (PageData.PageMargin != margin)
			{
				PageData.PageMargin = margin;
				OnPropertyChanged(nameof(PageData));
				HasUnsavedData = true;
			}
		}

		private void UpdatePageSize(Size? previousSize = null)
		{
			foreach (var pageLayout in Pages)
			{
				// Every page gets the page data's PageSize, then cells are rescaled from
				// previousSize when one is given, otherwise from the last recorded size.
				pageLayout.Width = m_pageData.PageSize.Width;
				pageLayout.Height = m_pageData.PageSize.Height;
			}

			ResizeCells(previousSize);
		}

		public void Initialize(PrintSettings printSettings)
		{
			// Repeated calls do nothing until Dispose clears the flag.
			if (m_initialized)
				return;
			m_initialized = true;
			m_printSettings = printSettings;

			// The work area for DesignPageSize in the current orientation is passed as the
			// previous size, so ResizeCells scales the cells from it to the current work area when
			// the two differ.
			UpdatePageSize(m_pageData.GetWorkAreaSize(PaperSizeManager.Size(m_pageData.DesignPageSize, m_pageData.PageOrientation), null));
		}

		public override void Dispose()
		{
			m_initialized = false;
			// Pages are disposed before Clear, which raises Reset on the collection and re-raises
			// ShowPageNumbers.
			foreach (var page in Pages)
				page.Dispose();
			Pages.Clear();

			base.Dispose();
		}

		#endregion // Other methods

		#region Event Handlers

		internal void OnPageDataPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(PageData.PageType):
				case nameof(PageData.PageOrientation):
					UpdatePageSize();
					break;
				case nameof(PageData.PageMargin):
					ResizeCells();
					break;
			}
		}

		#endregion // Event Handlers

		#region Cell Layout
		private bool SizeEquals(Size s1, Size s2)
		{
			// Comparing as float makes differences below float precision count as equal, so
			// rounding noise does not trigger a rescale.
			return (float)s1.Width - (float)s2.Width == 0
				   && (float)s1.Height - (float)s2.Height == 0;
		}

		private void ResizeCells(Size? previousSize = null)
		{
			// Before Initialize, neither scaling nor recording of the size happens.
			if (!m_initialized)
				return;
			var realPageSize = m_pageData.GetWorkAreaSize(null);

			// Scaling needs a previous size, a different current size and Ctrl not held; with Ctrl
			// held, cells keep their positions and sizes but the new size is still recorded. For
			// example, a width going from 700 to 350 halves every Cell_X and every cell Width.
			if ((previousSize ?? m_prevPageSize) is Size prevPageSize && !SizeEquals(realPageSize, prevPageSize) && !KeyboardHelper.IsCtrlDown)
			{
				// Scale the cell position and size to new page size
				double factorX = realPageSize.Width / prevPageSize.Width;
				double factorY = realPageSize.Height / prevPageSize.Height;

				foreach (var pageLayout in Pages)
				{
					foreach (var cellLayout in pageLayout.Cells)
					{
						cellLayout.Cell_X = cellLayout.Cell_X * factorX;
						cellLayout.Cell_Y = cellLayout.Cell_Y * factorY;
						cellLayout.Width = cellLayout.Width * factorX;
						cellLayout.Height = cellLayout.Height * factorY;
					}
				}
			}

			// Updated on every initialized call, so the next change is measured from this size.
			m_prevPageSize = realPageSize;
		}

		#endregion // Cell Layout


		public IList<string> GetGroupIds()
		{
			// Returns null without a page collection and an empty list when there are no cells;
			// ids keep their order of first appearance, and duplicates are skipped.
			if (m_pages == null)
				return null;
			var groupIds = new List<string>();
			foreach (var page in m_pages)
			{
				foreach (var cell in page.Cells)
				{
					var groupId = cell.PrintElementVM.GroupId;
					if (!groupIds.Contains(groupId))
						groupIds.Add(groupId);
				}
			}

			return groupIds;
		}

		public Earside GetGroupSide()
		{
			if (m_pages == null)
				return (Earside)(-1);
			// Starts from (Earside)(-1) and intersects it with each cell's GroupSide; with no
			// cells, the start value is returned.
			Earside earSide = (Earside)(-1);

			foreach (var page in m_pages)
			{
				foreach (var cell in page.Cells)
				{
					earSide = earSide.Intersect(cell.PrintElementVM.GroupSide);
				}
			}
			return earSide;
		}

		public bool IsModuleSpecific()
		{
			var groups = GetGroupIds();
			if (groups == null)
				return false;
			// True if any collected group id is a module id; false when there are no pages.
			return groups.Any(id => id.IsModuleId());
		}
	}
}
