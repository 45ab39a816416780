using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using Common.Config.Suite;
using Common.Interfaces.Access;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Setup;
using Common.Print.Data;
using Common.Print.Data.Enums;
using Common.Print.Model;
using Common.Print.ViewModels.Structure;
using Common.Print.Views;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services.Interfaces;
using Help;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

using SuiteResources = Common.Localization.Properties.Resources;
using PrintResources = Common.Localization.Properties.PrintModuleResources;

namespace Common.Print.ViewModels
{
   /// <summary>
   /// Dialog view model for choosing, editing, copying, deleting and running print templates; the
   /// commands built in the constructor are what the view binds to, and the public methods let
   /// other code produce output without showing the selector.
   /// </summary>
   public class PrintingViewModel : BaseDialogViewModel
   {
      #region Fields

      /// <summary>
      /// Null when the single-argument constructor is used; then Load keeps every template
      /// regardless of module, and Client, Sessions and User come only from the fields set by the
      /// public methods.
      /// </summary>
      private readonly IModuleController m_moduleController;
      /// <summary>
      /// Created by Load, directly or through the PrintPaths getter; holds template file names
      /// only, relative to the local PrintTemplates folder.
      /// </summary>
      private ObservableCollection<string> m_templatePaths;
      /// <summary>
      /// Receives the templates made by CreateTemplate.
      /// </summary>
      private readonly AsyncObservableCollection<PrintTemplateVM> m_printTemplates = new AsyncObservableCollection<PrintTemplateVM>();

      /// <summary>
      /// Set by each public output method and by EditTemplates, including to null; a null value
      /// lets the matching property fall back to the sessions or the module controller.
      /// </summary>
      private IClient m_client;
      private IList<ISession> m_sessions;

      /// <summary>
      /// WPF measures in units of 1/96 inch, so 816 x 1056 units is 8.5 by 11 inches.
      /// </summary>
      private readonly Size m_pageSize = new Size(816, 1056);
      /// <summary>
      /// File name of the template chosen in the selector; used whenever a command passes a bool
      /// instead of a file name.
      /// </summary>
      private string m_selectedPath;
      /// <summary>
      /// Non-null only while a preview started by PrintPreview is shown; Print checks it to decide
      /// whether to reload or dispose the template.
      /// </summary>
      private PrintPreviewViewModel m_printPreview;
      /// <summary>
      /// Non-null only while the editor window opened by EditPrintTemplate is showing.
      /// </summary>
      private PrintEditorViewModel m_printEditor;
      private bool m_isPrintOptionsVisible;

      #endregion

      #region Properties

      public PrintSettings PrintSettings { get; }
      public IConfiguration Configuration => SuiteProps.Configuration;
      public ISettingsManager SettingsManager => Configuration.SettingsManager;
      /// <summary>
      /// Falls back in order: the stored client, the client of the first session, then the
      /// database's selected client. Example: with no stored client and sessions from the module
      /// controller, the first session's client is used.
      /// </summary>
      public IClient Client => m_client ?? Sessions?.FirstOrDefault()?.Client ?? m_moduleController?.Database?.SelectedClient;
      public IList<ISession> Sessions => m_sessions ?? m_moduleController?.Sessions;
      public IUser User => m_moduleController?.User;

      public Size PageSize => m_pageSize;

      public string SelectedPath
      {
         get { return m_selectedPath; }
         set { SetProperty(value, ref m_selectedPath); }
      }

      /// <summary>
      /// Gets or sets the print paths. Assigned when settings are loaded.
      /// </summary>
      /// <value>
      /// The print paths.
      /// </value>
      public ObservableCollection<string> PrintPaths
      {
         // The first read calls Load, so reading this property can create folders and copy files.
         get
         {
            if (m_templatePaths == null)
            {
               Load();
            }

            return m_templatePaths;
         }
      }

      public bool IsPrintOptionsVisible
      {
         get { return m_isPrintOptionsVisible; }
         set { SetProperty(value, ref m_isPrintOptionsVisible); }
      }

      #endregion

      /// <summary>
      /// Builds every command; the two overloads of Print and PrintPreview used as command targets
      /// pass null sessions and client.
      /// </summary>
      public PrintingViewModel(PrintSettings printSettings)
      {
         PrintSettings = printSettings;

         PrintCommand = new Command(Print);
         ShowPreviewCommand = new Command(PrintPreview);
         EditPrintTemplateCommand = new Command(EditPrintTemplateButtonClick);
         DeletePrintTemplateCommand = new Command(DeletePrintTemplate);
         CopyPrintTemplateCommand = new Command(CopyPrintTemplate);
         CreateTemplateCommand = new ManualCommand(CreateTemplate);
         HelpCommand = new Command(() => HelpManager.ShowHelp("Print.SelectTemplate"));
         OpenFolderCommand = new Command(OpenTemplateFolder);
         m_title = PrintResources.PrintEditorPrintTemplateSelector;
      }

      public PrintingViewModel(PrintSettings printSettings, IModuleController moduleController)
         : this(printSettings)
      {
         m_moduleController = moduleController;
      }

      /// <summary>
      /// Assigns the print template files to the print paths list.
      /// </summary>
      public void Load()
      {
         // Creating the collection here, before PrintPaths is read further down, keeps the
         // PrintPaths getter from calling Load again.
         if (m_templatePaths == null)
         {
            m_templatePaths = new AsyncOrderedObservableCollection<string>();
         }

         // Templates are listed only from localFolder; defaultFolder and the protected application
         // folder are only sources that are copied into it.
         string localFolder = Path.Combine(Configuration.DataPath, "PrintTemplates");
         string defaultFolder = Path.Combine(Configuration.DataPath, "DefaultSettings", "PrintTemplates");

         // Will have no effect if folder exists
         FileHelper.CreateDirectory(localFolder);

         // Create Unused folder for removed default templates
         string unusedDir = Path.Combine(localFolder, "Unused");
         FileHelper.CreateDirectory(unusedDir);

         // Flag to ignore the default templates
         bool ignoreDefaultTemplates = PrintSettings.IgnoreDefaultTemplates || File.Exists(Path.Combine(defaultFolder, "IgnoreDefault.ignore")) || File.Exists(Path.Combine(localFolder, "IgnoreDefault.ignore"));

         // Copy the default templates if they aren't removed
         try
         {
            // If custom default templates don't exist, use application defaults
            if (!FileHelper.CopyDirectory(defaultFolder, localFolder, true, false, path => Path.GetExtension(path).ToLower() != ".ignore" && !File.Exists(Path.Combine(unusedDir, Path.GetFileName(path)))))
            {
               if (!ignoreDefaultTemplates)
               {
                  FileHelper.CopyDirectory(Path.Combine(Configuration.ProtectedDataPath, "Templates", "PrintTemplates"), localFolder, true, false, path => Path.GetExtension(path).ToLower() != ".ignore" && !File.Exists(Path.Combine(unusedDir, Path.GetFileName(path))));
               }
            }
         }
         catch
         {
         }

         // Grab the templates from the folder
         IEnumerable<string> templates = Directory.EnumerateFiles(localFolder, "*.ptpl");

         // Collects the file names that pass the module filter below.
         List<string> paths = new List<string>();

         foreach (string path in templates)
         {
            string fileName = Path.GetFileName(path);
            // Loaded only to inspect its module groups.
            PrintTemplateVM template = PrintSerializer.Load(fileName, true);

            // A module-specific template is kept when at least one of its group ids is a module id
            // that some shown module can print; with no module controller, or when the file fails
            // to load, the name is kept.
            if (template != null && template.IsModuleSpecific() && m_moduleController != null)
            {
               if (!template.GetGroupIds().Where(t => t.IsModuleId() && m_moduleController.ShownModules.Any(m => m.ModuleId.CanPrint(t.ToModuleId().Actual()))).Any())
               {
                  continue;
               }
            }

            paths.Add(fileName);
         }

         // Reconciles the bound collection in place so bindings keep the same instance: names
         // still on disk are dropped from paths, vanished ones are removed from the list, and only
         // new ones are appended. Example: list {A, B} and disk {B, C} removes A and adds C.
         List<string> pathsToRemove = new List<string>();
         foreach (string path in PrintPaths)
         {
            if (paths.Contains(path))
            {
               paths.Remove(path); // Already in there
            }
            else
            {
               pathsToRemove.Add(path); // No longer exists
            }
         }

         foreach (string path in pathsToRemove)
         {
            PrintPaths.Remove(path);
         }

         PrintPaths.AddRange(paths);

         // Set the default selected path
         SelectedPath = PrintPaths.FirstOrDefault(o => o == PrintSettings.GlobalDefaultPrintTemplate) ?? PrintPaths.FirstOrDefault();

         // Display Print Options (IsPrintOptionsVisible) if print templates exist
         IsPrintOptionsVisible = PrintPaths.Count != 0;

         // IsAdministrator is computed on each read, so raising the notification makes bound views
         // ask again.
         OnPropertyChanged("IsAdministrator");
      }

      /// <summary>
      /// Gives each cell the current Sessions, Client and User before loading its data, then
      /// initializes the template with PrintSettings; callers must store their sessions and client
      /// first because the properties are read here.
      /// </summary>
      private void InitializeTemplate(PrintTemplateVM template)
      {
         foreach (PrintPageLayoutVM page in template.Pages)
         {
            foreach (var cell in page.Cells)
            {
               cell.PrintElementVM.Sessions = Sessions;
               cell.PrintElementVM.Client = Client;
               cell.PrintElementVM.User = User;
               cell.PrintElementVM.Load(true);
            }
         }

         template.Initialize(PrintSettings);
      }

      /// <summary>
      /// Returns the template without loading its cells, or null when the file cannot be loaded.
      /// </summary>
      public PrintTemplateVM LoadTemplate(string path)
      {
         return LoadTemplate(path, false);
      }

      /// <summary>
      /// Each call in this class passes false and initializes later, after the caller has stored
      /// the sessions and client.
      /// </summary>
      private PrintTemplateVM LoadTemplate(string path, bool initialize = true)
      {
         PrintTemplateVM template = PrintTemplateVM.Load(path);

         if (template == null)
         {
            return null;
         }

         if (initialize)
         {
            InitializeTemplate(template);
         }

         return template;
      }

      #region Methods

      public IDialogHelper DialogHelper => SuiteProps.Dialog;

      /// <summary>
      /// Prepare/Load any report templates
      /// </summary>
      private PrintTemplateVM PrepareReportTemplate(object templateObject = null)
      {
         PrintTemplateVM template = null;

         // A string is a template file name and a bool means use SelectedPath; any other argument,
         // including a template object, leaves template null and shows the no-template message.
         if (templateObject is string || templateObject is bool)
         {
            string path = templateObject is bool ? m_selectedPath : templateObject as string;

            if (path != null)
            {
               template = LoadTemplate(path, false);
            }
         }

         if (template != null)
         {
            // Initialization happens here so it picks up the sessions and client the report
            // methods stored first.
            InitializeTemplate(template);
         }
         else
         {
            SuiteProps.WinMessageBox(SuiteResources.NoTemplateFound);
         }

         return template;
      }

      /// <summary>
      /// Writes the sequence into an XPS package held in memory and returns the package bytes as
      /// Base64; a null sequence yields an empty string.
      /// </summary>
      private static string SerializeXps(FixedDocumentSequence sequence)
      {
         if (sequence == null)
         {
            return string.Empty;
         }

         using (var memory = new MemoryStream())
         {
            Package package = Package.Open(memory, FileMode.Create);
            XpsDocument doc = new XpsDocument(package);

            // Write the fixed document sequence to the package
            XpsDocumentWriter dw = XpsDocument.CreateXpsDocumentWriter(doc);
            dw.Write(sequence);

            // The package and the document need to be closed before reading the stream
            doc.Close();
            package.Close();

            return Convert.ToBase64String(memory.ToArray());
         }
      }

      /// <summary>
      /// Returns an open XpsDocument backed by a uniquely named .xps file in the temp folder; the
      /// caller must close it and delete the file. The template is disposed when the using block
      /// ends, after the writer has consumed the paginator.
      /// </summary>
      private XpsDocument CreateXpsDocument(object templateObject = null, bool noCompression = false)
      {
         using (PrintTemplateVM template = PrepareReportTemplate(templateObject))
         {
            if (template == null)
            {
               return null;
            }

            SuiteProps.StartWaitCursor();

            string tempFolder = Path.GetTempPath();
            Guid guid = Guid.NewGuid();
            // The GUID in N format is 32 hex digits without hyphens; noCompression chooses between
            // no compression and maximum compression.
            XpsDocument xps = new XpsDocument(tempFolder + guid.ToString("N") + ".xps", FileAccess.ReadWrite, noCompression ? CompressionOption.NotCompressed : CompressionOption.Maximum);
            XpsDocumentWriter xpsWriter = XpsDocument.CreateXpsDocumentWriter(xps);

            foreach (PrintPageLayoutVM layout in template.Pages)
            {
               // Pages stay in their printing state only while the paginator builds and the writer
               // renders them.
               layout.IsPrinting = true;
            }

            PrintDocumentPaginator paginator = new PrintDocumentPaginator();
            paginator.CreateDocument(template);

            xpsWriter.Write(paginator);

            foreach (PrintPageLayoutVM layout in template.Pages)
            {
               layout.IsPrinting = false;
            }

            return xps;
         }
      }

      /// <summary>
      /// Returns the template as a Base64 XPS package, or an empty string when no template is
      /// found. The document is closed before its temp file is deleted, and a failed delete is
      /// ignored; sessions and client stay stored after the call.
      /// </summary>
      public string CreateXPSReport(object templateObject = null, IList<ISession> sessions = null, IClient client = null)
      {
         m_sessions = sessions;
         m_client = client;

         string reportData = string.Empty;

         try
         {
            XpsDocument doc = CreateXpsDocument(templateObject);

            if (doc != null)
            {
               reportData = SerializeXps(doc.GetFixedDocumentSequence());
               doc.Close();

               try
               {
                  // Remove temp file
                  File.Delete(doc.Uri.LocalPath);
               }
               catch
               {
               }
            }
         }
         finally
         {
            // Runs even when building the document throws.
            GC.Collect();
         }

         return reportData;
      }

      /// <summary>
      /// Rasterizes each paginated page and places the image on its own PDF page, returning the
      /// saved PDF as Base64. Returns null when no template is found or any step throws, in which
      /// case the exception is logged; quality overrides PrintSettings.PdfQuality for the image
      /// encoding.
      /// </summary>
      public string CreatePDFReport(object templateObject = null, IList<ISession> sessions = null, IClient client = null, int? quality = null)
      {
         m_sessions = sessions;
         m_client = client;

         using (PrintTemplateVM template = PrepareReportTemplate(templateObject))
         {
            if (template == null)
            {
               return null;
            }

            SuiteProps.StartWaitCursor();

            try
            {
               foreach (PrintPageLayoutVM layout in template.Pages)
               {
                  layout.IsPrinting = true;
               }

               PrintDocumentPaginator paginator = new PrintDocumentPaginator();
               paginator.CreateDocument(template);

               PdfDocument document = new PdfDocument();
               document.Info.Author = Configuration.CompanyName;

               // PDF measures in points of 1/72 inch; for example an 816 x 1056 unit page becomes
               // a 612 x 792 point media box.
               const double scale = .75; // 72 / 96
               PdfRectangle box = new PdfRectangle(new XPoint(0, 0), new XSize(paginator.PageSize.Width * scale, paginator.PageSize.Height * scale));

               for (int i = 0; i < paginator.PageCount; i++)
               {
                  PdfPage page = new PdfPage();
                  page.MediaBox = box;
                  document.Pages.Add(page);

                  using (XGraphics gfx = XGraphics.FromPdfPage(page))
                  {
                     // Paints a white background over the whole page before the page image is
                     // drawn on top.
                     gfx.DrawRectangle(XBrushes.White, new XRect(0, 0, page.Width.Point, page.Height.Point));

                     Visual view = paginator.GetPage(i).Visual;

                     if (view != null)
                     {
                        // VisualToStream picks PNG or JPEG from the quality value; the image is
                        // placed at the page's top-left corner.
                        gfx.DrawImage(XImage.FromStream(VisualToStream(view, quality ?? PrintSettings.PdfQuality)), new XPoint(0, 0));
                     }
                  }
               }

               using (MemoryStream stream = new MemoryStream())
               {
                  document.Save(stream);

                  foreach (PrintPageLayoutVM layout in template.Pages)
                  {
                     layout.IsPrinting = false;
                  }

                  document.Close();

                  return Convert.ToBase64String(stream.ToArray());
               }
            }
            catch (Exception ex)
            {
               ErrorLogger.LogWithTime("Printing-Pdf", ex);
            }
            finally
            {
               GC.Collect();
            }

            return null;
         }
      }

      /// <summary>
      /// Renders a visual to an image at 200 DPI and returns a new stream positioned at its start;
      /// the caller owns the stream.
      /// </summary>
      private static Stream VisualToStream(Visual view, int? quality = null)
      {
         Rect size;
         FrameworkElement element = view as FrameworkElement;

         // A FrameworkElement is measured with unlimited space and arranged at its desired size so
         // ActualWidth and ActualHeight are set; any other visual uses the bounds of its drawn
         // content.
         if (element != null)
         {
            // Size the element before rendering it
            element.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));
            element.UpdateLayout();

            size = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
         }
         else
         {
            size = VisualTreeHelper.GetDescendantBounds(view);
         }

         double defaultRes = 96;
         // The scale is 200 / 96, about 2.083; an 816-unit-wide page becomes (int)(816 × 2.083) =
         // 1700 pixels, and passing 200 as the bitmap DPI keeps its physical size equal to the
         // visual's.
         double renderX = 200 / defaultRes;
         double renderY = 200 / defaultRes;

         // HIGH DPI
         int width = (int)(size.Width * renderX);
         int height = (int)(size.Height * renderY);

         RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, renderX * defaultRes, renderY * defaultRes, PixelFormats.Pbgra32);
         bmp.Render(view);

         MemoryStream stream = new MemoryStream();
         // A quality other than 100 selects JPEG with that QualityLevel; null or 100 selects
         // lossless PNG. Example: 80 gives JPEG at level 80.
         BitmapEncoder encoder = (quality.HasValue && quality.Value != 100) ? (BitmapEncoder)new JpegBitmapEncoder { QualityLevel = quality.Value } : new PngBitmapEncoder();

         encoder.Frames.Add(BitmapFrame.Create(bmp));
         encoder.Save(stream);

         // Rewinds so a reader such as XImage.FromStream starts at the first byte.
         stream.Seek(0, SeekOrigin.Begin);

         return stream;
      }


      /// <summary>
      /// Command target; null sessions and client make Client and Sessions fall back to the module
      /// controller.
      /// </summary>
      private void Print(object templateObject)
      {
         Print(templateObject, null, null);
      }

      /// <summary>
      /// Resolves a template from a file name, a bool (SelectedPath), a template object or a
      /// paginator's current template, configures a PrintDialog and prints. With PrinterName the
      /// matching queue is used and no dialog is shown; without it the user picks a printer and may
      /// cancel. Errors are logged and shown, and GC runs in all cases.
      /// </summary>
      public void Print(object templateObject, IList<ISession> sessions = null, IClient client = null, string PrinterName = null)
      {
         SuiteProps.StartWaitCursor();

         // Set report settings
         m_client = client;
         m_sessions = sessions;
         PrintTemplateVM template = null;
         bool isPath = false;

         try
         {
            if (templateObject is string || templateObject is bool)
            {
               string path = templateObject is bool ? m_selectedPath : templateObject as string;

               if (path != null)
               {
                  template = LoadTemplate(path, false);
               }

               // Marks a template this method loaded itself, which it may dispose after printing.
               isPath = true;
            }
            else if (templateObject is PrintTemplateVM)
            {
               template = templateObject as PrintTemplateVM;
            }
            else if (templateObject is PrintDocumentPaginator)
            {
               template = (templateObject as PrintDocumentPaginator).CurrentTemplate;
            }

            // Print
            if (template != null)
            {
               try
               {
                  PrintDialog dialog = new PrintDialog();
                  // Lets the user choose a page range in the dialog.
                  dialog.UserPageRangeEnabled = true;

                  // Show dialog
                  Func<bool> _ShowDialog = () => dialog.ShowDialog() ?? false;

                  // The printer is matched by FullName among local and connected queues; no match
                  // throws, which the outer catch logs and shows.
                  if (!string.IsNullOrWhiteSpace(PrinterName))
                  {
                     LocalPrintServer printserver = new LocalPrintServer();
                     PrintQueueCollection printQueues = printserver.GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });

                     dialog.PrintQueue = printQueues.Where(n => n.FullName == PrinterName).FirstOrDefault();
                     // The ticket is cleared after the queue changes and before the page size and
                     // orientation below are written to dialog.PrintTicket.
                     dialog.PrintTicket = null;

                     if(dialog.PrintQueue == null)
                     {
                        throw new PrintDialogException($"Cannot find printer: {PrinterName}");
                     }
                  }

                  // The paper size comes from the template's page type through PaperSizeManager.
                  dialog.PrintTicket.PageMediaSize = PaperSizeManager.GetPageMediaSize(template.PageData.PageType);
                  // When the template's orientation equals its enum default, Landscape is
                  // requested; any other value requests Portrait.
                  dialog.PrintTicket.PageOrientation = (template.PageData.PageOrientation == default) ? System.Printing.PageOrientation.Landscape : System.Printing.PageOrientation.Portrait;

                  // If no printer name is given, show the dialog
                  if (!string.IsNullOrWhiteSpace(PrinterName) || _ShowDialog())
                  {
                     try
                     {
                        // Reached only when a printer name was given or the user confirmed the
                        // dialog; the || stops the dialog from showing in the first case, and
                        // cells load only here, so cancelling loads no data.
                        InitializeTemplate(template);
                        // Returning here happens before IsPrinting is set, so no page flags need
                        // resetting; the outer finally still runs GC.
                        if (!ValidatePrintArea(template, dialog))
                        {
                           return;
                        }
                        SuiteProps.StartWaitCursor();

                        foreach (PrintPageLayoutVM layout in template.Pages)
                        {
                           layout.IsPrinting = true;
                        }

                        PrintDocumentPaginator paginator = new PrintDocumentPaginator();
                        paginator.CreateDocument(template);

                        // The job name is the file-safe template name followed by "_Print
                        // Document".
                        dialog.PrintDocument(paginator, $"{FileHelper.GetSafeFileName(template.Name, true)}_Print Document");
                     }
                     catch (Exception ex)
                     {
                        ErrorLogger.LogWithTime("Printing", ex);
                     }

                     // Flags are cleared even when printing failed, since the inner catch absorbs
                     // the error.
                     foreach (PrintPageLayoutVM layout in template.Pages)
                     {
                        layout.IsPrinting = false;
                     }

                     if (m_printEditor != null)
                     {
                        m_printEditor.IsPrinting = false;
                     }

                     // While an editor or preview still shows this template, its pages reload
                     // their information instead; otherwise a template this method loaded from a
                     // file is disposed. Templates passed in as objects are left to their owner.
                     if (m_printEditor != null || m_printPreview != null)
                     {
                        template.Pages.All(x => x.ReloadInformation());
                     }
                     else if (isPath)
                     {
                        template.Dispose();
                     }
                  }
               }
               catch (Exception ex)
               {
                  ErrorLogger.LogWithTime("Printing", ex);
                  SuiteProps.ErrorMessageBox(ex.Message);
               }
            }
         }
         finally
         {
            GC.Collect();
         }
      }

      /// <summary>
      /// Compares whole-unit page values of the template with the dialog's printable area. Example:
      /// an 816-wide template against a 768-wide printable area adds the size warning; with 48-unit
      /// side margins its working width of 720 fits, so the second warning is skipped. No warnings
      /// returns true; otherwise the user's Yes/No answer decides.
      /// </summary>
      private bool ValidatePrintArea(PrintTemplateVM template, PrintDialog dialog)
      {
         StringBuilder message = new StringBuilder();

         if (Math.Floor(template.PageData.PageSize.Width) != Math.Floor(dialog.PrintableAreaWidth) ||
            Math.Floor(template.PageData.PageSize.Height) != Math.Floor(dialog.PrintableAreaHeight))
         {
            message.AppendLine(SuiteResources.Warning);
            message.AppendLine("");
            message.AppendLine(PrintResources.PrintMessageBoxSizeMismatchMessage);
         }

         if (Math.Floor(template.PageData.PageSize.Width - template.PageData.PageMargin.Left - template.PageData.PageMargin.Right) > Math.Floor(dialog.PrintableAreaWidth) ||
            Math.Floor(template.PageData.PageSize.Height - template.PageData.PageMargin.Top - template.PageData.PageMargin.Bottom) > Math.Floor(dialog.PrintableAreaHeight))
         {
            message.AppendLine("");
            message.AppendLine(PrintResources.PrintWorkingAreaTemplateExceedsPrintPage);
         }

         if (string.IsNullOrEmpty(message.ToString()))
         {
            return true;
         }

         return SuiteProps.QuestionMessageBox(message + "\n" + SuiteResources.Continue_Question, SuiteResources.Continue_Question, MessageBoxButton.YesNo);
      }

      /// <summary>
      /// Command target; uses null sessions and client, like the Print command.
      /// </summary>
      private void PrintPreview(object templateObject)
      {
         PrintPreview(templateObject, null, null);
      }

      /// <summary>
      /// Builds a paginator with pages in preview state and shows it in a modal preview dialog. A
      /// file name, bool or template object is accepted; a paginator argument yields no template
      /// and returns at once.
      /// </summary>
      public void PrintPreview(object templateObject, IList<ISession> sessions = null, IClient client = null)
      {
         SuiteProps.StartWaitCursor();

         // Set report settings
         m_client = client;
         m_sessions = sessions;
         PrintTemplateVM template = null;
         bool isPath = false;

         try
         {
            if (templateObject is string || templateObject is bool)
            {
               string path = null;

               if (templateObject is bool)
               {
                  path = m_selectedPath;
               }
               else
               {
                  path = templateObject as string;
               }

               if (path != null)
               {
                  template = LoadTemplate(path, false);
               }

               isPath = true;
            }
            else if (templateObject is PrintTemplateVM)
            {
               template = templateObject as PrintTemplateVM;
            }

            if (template == null)
            {
               return;
            }

            try
            {
               InitializeTemplate(template);

               PrintDocumentPaginator paginator = new PrintDocumentPaginator();

               foreach (PrintPageLayoutVM layout in template.Pages)
               {
                  layout.IsPreviewPrinting = true;
               }

               paginator.CreateDocument(template);

               // The preview's own print command reuses this call's sessions and client; the
               // second argument tells it whether the editor is open.
               m_printPreview = new PrintPreviewViewModel(paginator, m_printEditor != null)
               {
                  PrintCommand = new Command(o => Print(o, sessions, client)),
               };

               // Blocks until the preview closes; meanwhile m_printPreview is set, so a Print
               // started from the preview reloads rather than disposes the template.
               DialogHelper.ShowDialog(m_printPreview);
               m_printPreview = null;

               foreach (PrintPageLayoutVM layout in template.Pages)
               {
                  layout.IsPreviewPrinting = false;
               }

               if (m_printEditor != null)
               {
                  m_printEditor.IsPrinting = false;
               }

               if (m_printEditor != null || m_printPreview != null)
               {
                  template.Pages.All(p => p.ReloadInformation());
               }
               else if (isPath)
               {
                  template.Dispose();
               }
            }
            catch (Exception ex)
            {
               ErrorLogger.Log("Printing", ex);
               SuiteProps.ErrorMessageBox(ex.Message);
            }
         }
         finally
         {
            GC.Collect();
         }
      }

      /// <summary>
      /// Stores the sessions and client used later by the editor and previews, then shows this view
      /// model modally.
      /// </summary>
      public void EditTemplates(IList<ISession> sessions = null, IClient client = null)
      {
         try
         {
            m_client = client;
            m_sessions = sessions;
            SuiteProps.Dialog.ShowDialog(this);
         }
         finally
         {
            GC.Collect();
         }
      }

      #endregion

      #region Commands

      public Command ShowPreviewCommand { get; }
      public Command EditPrintTemplateCommand { get; }
      public Command DeletePrintTemplateCommand { get; }
      public Command CopyPrintTemplateCommand { get; }
      public ManualCommand CreateTemplateCommand { get; }
      public Command PrintCommand { get; }
      public Command OpenFolderCommand { get; }

      #endregion

      #region Methods

      /// <summary>
      /// Starts a template with a generated name based on the default file name and opens it in the
      /// editor; it reaches PrintPaths only when saved.
      /// </summary>
      private void CreateTemplate()
      {
         PrintTemplateVM template = new PrintTemplateVM();
         template.Name = template.MakeNewName(PrintResources.PrintEditorDefaultFileName);
         m_printTemplates.Add(template);

         EditPrintTemplate(template);
      }

      /// <summary>
      /// Loads the named template and saves it as a new file; the handlers are attached only around
      /// SaveNew so the copy's file name is added to PrintPaths.
      /// </summary>
      private void CopyPrintTemplate(object parameter)
      {
         string filename = parameter as string;

         if (filename != null)
         {
            PrintTemplateVM template = PrintTemplateVM.Load(filename);

            if (template != null)
            {
               template.TemplateSaved += OnPrintTemplateViewModelTemplateSaved;
               template.TemplateDeleted += OnPrintTemplateViewModelTemplateDeleted;
               template.SaveNew();
               template.TemplateSaved -= OnPrintTemplateViewModelTemplateSaved;
               template.TemplateDeleted -= OnPrintTemplateViewModelTemplateDeleted;
            }
         }
      }

      /// <summary>
      /// After the user confirms, a template that also exists in either default folder is moved to
      /// Unused, which Load's copy filter checks, so it is not restored on the next load; with
      /// IgnoreDefaultTemplates set, or for other templates, the file is deleted. File errors are
      /// ignored and the list entry is removed either way.
      /// </summary>
      private void DeletePrintTemplate(object nameObj)
      {
         string name = nameObj as string;
         if (name == null)
         {
            return;
         }

         if (SuiteProps.QuestionMessageBox(PrintResources.PrintMessageBoxFileDeletionMessage, null, MessageBoxButton.YesNo))
         {
            string templatesPath = Path.Combine(Configuration.DataPath, "PrintTemplates");
            string path = Path.Combine(templatesPath, name);
            string unusedPath = Path.Combine(templatesPath, "Unused", Path.GetFileName(name));

            // Attempt to remove the file
            try
            {
               if (File.Exists(path))
               {
                  // Keep removed default templates in the Unused folder
                  if (!PrintSettings.IgnoreDefaultTemplates &&
                      (File.Exists(Path.Combine(Configuration.DataPath, "DefaultSettings", "PrintTemplates", name)) ||
                       File.Exists(Path.Combine(Configuration.ProtectedDataPath, "Templates", "PrintTemplates", name))))
                  {
                     FileHelper.MoveFile(path, unusedPath, true);
                  }
                  else
                  {
                     File.Delete(path);
                  }
               }
            }
            catch
            {
            }

            // Matching ignores case, as the save and delete handlers do.
            PrintPaths.Remove(PrintPaths.First(x => name.EqualsNoCase(x)));

            if (PrintPaths.Count == 0)
            {
               IsPrintOptionsVisible = false;
            }
            else
            {
               IsPrintOptionsVisible = true;
            }
         }
      }

      /// <summary>
      /// Loads the named template without initializing it and opens the editor; errors from loading
      /// or editing are logged.
      /// </summary>
      private void EditPrintTemplateButtonClick(object name)
      {
         var filename = name as string;

         if (filename == null)
         {
            return;
         }

         try
         {
            var template = LoadTemplate(filename, false);

            if (template != null)
            {
               EditPrintTemplate(template);
            }
         }
         catch (Exception ex)
         {
            ErrorLogger.Log("Printing", ex);
         }
      }

      /// <summary>
      /// Shows the editor modally, owned by the active window. The editor's print and preview
      /// commands call back into this class, and m_printEditor stays set until the window closes so
      /// those calls keep the template alive; afterwards the handlers are detached and both editor
      /// and template disposed.
      /// </summary>
      private void EditPrintTemplate(PrintTemplateVM template)
      {
         SuiteProps.StartWaitCursor();

         template.TemplateSaved += OnPrintTemplateViewModelTemplateSaved;
         template.TemplateDeleted += OnPrintTemplateViewModelTemplateDeleted;

         m_printEditor = new PrintEditorViewModel(m_moduleController, template)
         {
            PrintCommand = new Command(Print),
            PreviewCommand = new Command(PrintPreview),
            User = User,
            Client = Client,
            Sessions = Sessions
         };

         var window = (Window)BaseStyledWindow.GetOrCreateWindow<PrintEditorWindow>(m_printEditor);
         window.ShowInTaskbar = false;
         window.ResizeMode = ResizeMode.CanResizeWithGrip;
         window.Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
         window.ShowDialog();

         m_printEditor.Dispose();
         m_printEditor = null;

         template.TemplateSaved -= OnPrintTemplateViewModelTemplateSaved;
         template.TemplateDeleted -= OnPrintTemplateViewModelTemplateDeleted;

         template.Dispose();

         GC.Collect();
      }

      /// <summary>
      /// Adds the saved template's file name unless an entry already matches ignoring case, then
      /// shows the options.
      /// </summary>
      private void OnPrintTemplateViewModelTemplateSaved(object sender, EventArgs e)
      {
         if (PrintPaths != null && !PrintPaths.Any(x => x.EqualsNoCase((sender as PrintTemplateVM).GetFileName()))) // Not already in the list
         {
            PrintPaths.Add((sender as PrintTemplateVM).GetFileName()); // File path binded to select Print Templates
         }

         if (PrintPaths.Count == 0)
         {
            IsPrintOptionsVisible = false;
         }
         else
         {
            IsPrintOptionsVisible = true;
         }
      }

      /// <summary>
      /// Removes the entry matching the template's original file name, ignoring case, and hides the
      /// options when none remain.
      /// </summary>
      private void OnPrintTemplateViewModelTemplateDeleted(object sender, EventArgs e)
      {
         if (PrintPaths != null && PrintPaths.Any(x => x.EqualsNoCase((sender as PrintTemplateVM).GetOriginalFileName()))) // Still in the list
         {
            PrintPaths.Remove(PrintPaths.First(x => x.EqualsNoCase((sender as PrintTemplateVM).GetOriginalFileName()))); // File path binded to select Print Templates
         }

         // Display Print Options (IsPrintOptionsVisible) if print templates exist
         IsPrintOptionsVisible = PrintPaths.Count != 0;
      }

      /// <summary>
      /// Opens the local template folder through the shell; a failure shows the message together
      /// with the folder path.
      /// </summary>
      private void OpenTemplateFolder()
      {
         string templatesPath = Path.Combine(Configuration.DataPath, "PrintTemplates");

         try
         {
            Process.Start(templatesPath);
         }
         catch (Exception ex)
         {
            SuiteProps.WarningMessageBox(ex.Message + "\n\n" + templatesPath);
         }
      }

      #endregion

      #region Overrides

      /// <summary>
      /// True only when an access manager is registered and its level is at least
      /// Administrator.
      /// </summary>
      public bool IsAdministrator => SuiteProps.Resolve<IAccessManager>()?.CurrentAccessLevel >= AccessLevel.Administrator;

      protected override void Deactivate()
      {
         base.Deactivate();
      }

      /// <summary>
      /// Creates the view shown for this dialog, bound to this view model.
      /// </summary>
      protected override FrameworkElement GenerateView()
      {
         return new PrintingView(this);
      }

      #endregion
   }
}
