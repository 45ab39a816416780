/*
 * View model for one cell on a print page layout: it holds the cell's position and size, its
 * border, padding and margin, and at most one hosted print element view model. Size changes flow
 * both ways: the cell pushes its size and minimums into the element, and when the element's
 * Content changes the cell reads defaults and limits back from the element and its framework
 * control. Font size, alignment, settings view, group id and tool flags are read through the
 * element and fall back to defaults when none is attached. Only members marked JsonProperty are
 * serialized, and unsaved-change state combines the cell's own flag with the element's.
 */
using Common.Config.Suite;
using Common.Print.Data;
using Common.Print.Model;
using Common.Print.ViewModels.Standard;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

using System;
using System.Windows;
using System.Windows.Controls;

namespace Common.Print.ViewModels.Structure
{
     [Serializable, JsonObject(MemberSerialization.OptIn), ExplicitUnsavedData]
     public class PrintCellVM : SimpleBaseDataViewModel
     {
          #region - Members -
          /// <summary>
          /// Cell size fields; the min and max setters adjust these so the size stays within the
          /// limits they set.
          /// </summary>
          private double m_width;
          private double m_height;
          private double m_minWidth;
          private double m_minHeight;
          /// <summary>
          /// Max limits start unbounded, so a cell stays unclamped until a max is set from its
          /// element.
          /// </summary>
          private double m_maxHeight = double.PositiveInfinity;
          private double m_maxWidth = double.PositiveInfinity;
          private double m_borderThikness;
          private double m_padding;
          private double m_margin;
          private bool m_isPrinting;
          private bool m_isPreviewPrinting;
          private bool m_isGrabEnabled;
          private bool m_isHitTestVisible = true;
          private bool m_isMarqueeVisible = true;
          private Point m_cellPosition;
          private PrintElementViewModel m_printElementVM;
          #endregion
          #region - Constructor -
          public PrintCellVM() { }
          public PrintCellVM(PrintPageLayoutVM parentPage) { ParentPage = parentPage; }
          #endregion
          #region - Public -

          #region - Properties -

          public PrintPageLayoutVM ParentPage { get; set; }

          #region - Commands -

          public Command DeleteCommand { get; set; }
          public Command SettingsCommand { get; set; }
          public Command FormatTextCommand { get; set; }
          #endregion

          #region - PrintCellFunction_format -

          /// <summary>
          /// The ShouldSerialize methods below leave this and the next two values out of JSON while
          /// they are zero.
          /// </summary>
          [JsonProperty]
          [SetUnsavedData]
          public double BorderThickness
          {
               get { return m_borderThikness; }
               set { SetProperty(value, ref m_borderThikness); }
          }

          [JsonProperty]
          [SetUnsavedData]
          public double Padding
          {
               get { return m_padding; }
               set { SetProperty(value, ref m_padding); }
          }

          [JsonProperty]
          [SetUnsavedData]
          public double Margin
          {
               get { return m_margin; }
               set { SetProperty(value, ref m_margin); }
          }

          [SetUnsavedData]
          public double FontSize
          {
               // With no element attached this reads 12, the same value the setter maps to null.
               get { return m_printElementVM?.FontSize ?? 12; }
               set { SetProperty(value, FontSize, () =>
               {
                    // The default size 12 is stored on the element as null, so only non-default
                    // sizes are kept there; setting 14 stores 14, setting 12 clears it.
                    if (m_printElementVM != null)
                         m_printElementVM.FontSize = value == 12 ? (double?)null : value;
               }); }
          }

          [SetUnsavedData]
          public HorizontalAlignment HorizontalAlignment
          {
               // Center is the fallback here and is stored on the element as null, the same way
               // FontSize treats 12.
               get { return m_printElementVM?.HorizontalAlignment ?? HorizontalAlignment.Center; }
               set { SetProperty(value, HorizontalAlignment, () =>
               {
                    if (m_printElementVM != null)
                         m_printElementVM.HorizontalAlignment = value == HorizontalAlignment.Center ? (HorizontalAlignment?)null : value;
               }); }
          }

          /// <summary>
          /// Json.NET calls these ShouldSerialize methods by naming convention to decide whether
          /// each property is written.
          /// </summary>
          public bool ShouldSerializeBorderThickness() { return BorderThickness != 0; }
          public bool ShouldSerializePadding() { return Padding != 0; }
          public bool ShouldSerializeMargin() { return Margin != 0; }

          #endregion
          #region - PrintCellFunction_status -

          public bool IsPrinting
          {
               get { return m_isPrinting; }
               set
               {
                    // Further work runs only when the value really changed, so repeated
                    // assignments raise no extra notifications.
                    if (SetProperty(value, ref m_isPrinting))
                    {
                         // IsPrintingOrPreviewing has no setter, so it must be raised by hand
                         // whenever either flag changes.
                         OnPropertyChanged(nameof(IsPrintingOrPreviewing));
                         if (m_printElementVM != null)
                              m_printElementVM.IsPrinting = value;
                    }
               }
          }

          public bool IsPreviewPrinting
          {
               get { return m_isPreviewPrinting; }
               set
               {
                    if (SetProperty(value, ref m_isPreviewPrinting))
                    {
                         OnPropertyChanged(nameof(IsPrintingOrPreviewing));
                         // Both this flag and IsPrinting write to the element's single IsPrinting
                         // flag, so the element holds whichever of the two changed last.
                         if (m_printElementVM != null)
                              m_printElementVM.IsPrinting = value;
                    }
               }
          }

          public bool IsPrintingOrPreviewing => m_isPrinting || m_isPreviewPrinting;

          public bool IsGrabEnabled
          {
               get { return m_isGrabEnabled; }
               set { SetProperty(value, ref m_isGrabEnabled); }
          }

          public bool IsHitTestVisible
          {
               get { return m_isHitTestVisible; }
               set { SetProperty(value, ref m_isHitTestVisible); }
          }

          public bool IsMarqueeVisible
          {
               get { return m_isMarqueeVisible; }
               set { SetProperty(value, ref m_isMarqueeVisible); }
          }

          // check for child element unsaved data
          public override bool HasUnsavedData
          {
               get
               {
                    // A cell counts as unsaved if either it or its element is; a cell with no
                    // element relies on its own flag alone.
                    if (base.HasUnsavedData)
                         return true;
                    return m_printElementVM?.HasUnsavedData ?? false;
               }
               set
               {
                    base.HasUnsavedData = value;
                    // Clearing the flag also clears the element's, but setting it to true leaves
                    // the element's flag alone.
                    if (m_printElementVM != null && !value)
                         m_printElementVM.HasUnsavedData = false;
               }
          }

          #endregion

          public Control PrintToolSettings
          {
               get { return m_printElementVM?.SettingsView; }
               set
               {
                    // The comparison yields true, false or null; only an attached element whose
                    // current view differs from the value gets the new view.
                    if (m_printElementVM?.SettingsView.Equals(value) == false)
                         m_printElementVM.SettingsView = value;
               }
          }

          public string GroupId => m_printElementVM?.GroupId;
          public bool HasTextTools => m_printElementVM?.HasTextTools ?? false;
          public bool HasFontSize => m_printElementVM?.HasFontSize ?? false;
          public bool HasHorizontalAlignment => m_printElementVM?.HasHorizontalAlignment ?? false;

          /// <summary>
          /// Width including padding and margin
          /// </summary>
          [JsonProperty]
          [SetUnsavedData]
          public double Width
          {
               get { return m_width; }
               set
               {
                    // SetProperty returns false when the value is unchanged, which skips the min
                    // check and the element update.
                    if(SetProperty(value, ref m_width))
                    {
                         // A width below the minimum lowers the minimum rather than being raised
                         // to it: with MinWidth 120, setting Width to 100 makes MinWidth 100.
                         if (Width < MinWidth)
                              MinWidth = Width;

                         // Each real size change is forwarded so the hosted element matches the
                         // cell.
                         UpdateElementSize(m_printElementVM);
                    }
               }
          }

          /// <summary>
          /// Height including padding and margin
          /// </summary>
          [JsonProperty]
          [SetUnsavedData]
          public double Height
          {
               get { return m_height; }
               set 
               {
                    if(SetProperty(value, ref m_height))
                    {
                         if (Height < MinHeight)
                              MinHeight = Height;

                         UpdateElementSize(m_printElementVM);
                    }
               }
          }

          /// <summary>
          /// Minimum height including padding and margin
          /// </summary>
          public double MinHeight
          {
               get { return m_minHeight; }
               set 
               { 
                    // The setter's result is not checked, so the clamp below runs even when the
                    // minimum is unchanged.
                    SetProperty(value, ref m_minHeight);
                    // Raising the minimum above the current height grows the cell: Height 50 with
                    // MinHeight set to 80 calls the Height setter with 80, which then updates the
                    // element.
                    if (m_height < m_minHeight)
                         Height = m_minHeight;
               }
          }

          /// <summary>
          /// Minimum width including padding and margin
          /// </summary>
          public double MinWidth
          {
               get { return m_minWidth; }
               set 
               { 
                    SetProperty(value, ref m_minWidth);
                    if (m_width < m_minWidth)
                         Width = m_minWidth;
               }
          }

          /// <summary>
          /// Maximum height including padding and margin
          /// </summary>
          public double MaxHeight
          {
               get { return m_maxHeight; }
               set 
               { 
                    // Lowering the maximum below the current height shrinks the cell through the
                    // Height setter, so the element follows.
                    SetProperty(value, ref m_maxHeight);
                    if (m_height > m_maxHeight)
                         Height = m_maxHeight;
               }
          }

          /// <summary>
          /// Maximum width including padding and margin
          /// </summary>
          public double MaxWidth
          {
               get { return m_maxWidth; }
               set 
               { 
                    SetProperty(value, ref m_maxWidth);
                    if (m_width > m_maxWidth)
                         Width = m_maxWidth;
               }
          }

          /// <summary>
          /// Shared static settings taken from the element view model type; SnapToGrid reads the
          /// editor grid from here.
          /// </summary>
          public static PrintSettings PrintSettings => PrintElementViewModel.PrintSettings;

          [JsonProperty]
          [SetUnsavedData]
          public Point CellPostion
          {
               get { return m_cellPosition; }
               set 
               {
                    // Cell_X and Cell_Y are views of this point, so both are raised when the whole
                    // point is replaced.
                    if(SetProperty(value, ref m_cellPosition))
                    {
                         OnPropertyChanged(nameof(Cell_X));
                         OnPropertyChanged(nameof(Cell_Y));
                    }
               }
          }
          public double Cell_X
          {
               get { return m_cellPosition.X; }
               set
               {
                    // The point's field is changed in place, bypassing the CellPostion setter, so
                    // that setter's notifications do not fire.
                    if (m_cellPosition.X == value) return;
                    m_cellPosition.X = value;
                    OnPropertyChanged(nameof(Cell_X));
                    // The change is marked unsaved here directly.
                    HasUnsavedData = true;
               }
          }
          public double Cell_Y
          {
               get { return m_cellPosition.Y; }
               set
               {
                    if (m_cellPosition.Y == value) return;
                    m_cellPosition.Y = value;
                    OnPropertyChanged(nameof(Cell_Y));
                    HasUnsavedData = true;
               }
          }

          /// <summary>
          /// Rounds x to the nearest grid multiple, with a half step rounding up.
          /// </summary>
          public static double SnapToGrid(double x)
          {
               // Holding Shift switches to a step of 1; holding Alt doubles whichever step
               // applies.
               var grid = KeyboardHelper.IsShiftDown ? 1 : PrintSettings.EditorGrid;

               if (KeyboardHelper.IsAltDown)
                    grid *= 2;

               // With grid 10, x = 23 has remainder 3, below 5, so it drops to 20; x = 27 has
               // remainder 7, so it rises by 3 to 30. A negative x gives a remainder of zero or
               // below, so it always moves up toward zero, e.g. -7 gives 0.
               var remainder = x % grid;
               if (remainder != 0)
               {
                    if (remainder < grid / 2d)
                         x -= remainder;
                    else x += grid - remainder;
               }
               return x;
          }

          public static Point SnapToGrid(Point p) => new Point(SnapToGrid(p.X), SnapToGrid(p.Y));

          #endregion
          #region - PrintCellElement -

          private void OnPrintElementViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
          {
               // Only a change of Content causes the cell to recompute its size.
               if (args.PropertyName == nameof(PrintElementVM.Content))
                    UpdatePrintElementContent();
          }

          private void UpdatePrintElementContent()
          {
               // Nothing happens until the element has content to measure.
               if (m_printElementVM?.Content != null)
               {
                    // Cell dimensions are worked out first so the width and height copied to the
                    // element next are already final.
                    SetCellDimensions();
                    m_printElementVM.Width = Width;
                    m_printElementVM.Height = Height;

                    // Positive element minimums then override the cell's, and the min setters grow
                    // the cell if it is smaller.
                    if (m_printElementVM.MinHeight > 0)
                         MinHeight = m_printElementVM.MinHeight;
                    if (m_printElementVM.MinWidth > 0)
                         MinWidth = m_printElementVM.MinWidth;
               }
          }

          private void SetCellDimensions()
          {
               if (m_printElementVM?.Content is FrameworkElement element)
               {
                    // The currently selected paper is used when an editor is active; otherwise the
                    // default paper size is used.
                    var paperSize = PrintEditorViewModel.Current?.SelectedPaperName ?? PaperSizeManager.DefaultPaperSize;

                    // The element's default width applies only to a cell whose width is still 0,
                    // such as a new cell. It is scaled by the paper ratio after the parent
                    // template's page margin, so the parent page and template must be set. A cell
                    // loaded with a stored width keeps that width.
                    if (Width == 0 && m_printElementVM.DefaultWidth != null)
                         Width = m_printElementVM.DefaultWidth.Value *
                                     PaperSizeManager.Ratio(paperSize, ParentPage.ParentTemplate.PageData.PageMargin.MarginSize(), true);
                    else if (element.Width > 0 || element.Width == double.NaN)
                         Width = element.Width;

                    // The default height is taken as is, with no paper ratio applied.
                    if (Height == 0 && m_printElementVM.DefaultHeight != null)
                         Height = m_printElementVM.DefaultHeight.Value;
                    else if (element.Height > 0 || element.Height == double.NaN)
                         Height = element.Height;

                    if (element.MinHeight > 0)
                         MinHeight = element.MinHeight;
                    if (element.MinWidth > 0)
                         MinWidth = element.MinWidth;
                    // Max limits are copied only when the control sets one; an unbounded control
                    // leaves the cell's max unchanged.
                    if (element.MaxHeight != double.PositiveInfinity)
                         MaxHeight = element.MaxHeight;
                    if (element.MaxWidth != double.PositiveInfinity)
                         MaxWidth = element.MaxWidth;

                    // The control's own width and height are used as its right and bottom offsets
                    // on a Canvas.
                    Canvas.SetRight(element, element.Width);
                    Canvas.SetBottom(element, element.Height);
               }
          }

          [JsonProperty("Element")]
          [SetUnsavedData]
          public PrintElementViewModel PrintElementVM
          {
               get { return m_printElementVM; }
               set
               {
                    // The old element is detached first so it no longer raises events into this
                    // cell or refers back to it.
                    if (m_printElementVM != null)
                    {
                         m_printElementVM.PropertyChanged -= OnPrintElementViewModelPropertyChanged;
                         m_printElementVM.ParentCell = null;
                    }

                    SetProperty(value, ref m_printElementVM);

                    // The new element is subscribed and linked back to this cell before sizing,
                    // because sizing reads and writes the element.
                    m_printElementVM.PropertyChanged += OnPrintElementViewModelPropertyChanged;
                    m_printElementVM.ParentCell = this;

                    // Sizing runs before the notifications below, so bindings read the updated
                    // width, height and minimums.
                    UpdatePrintElementContent();
                    // These properties read through the element, so the views bound to them must
                    // refresh when it is replaced.
                    OnPropertyChanged(nameof(PrintToolSettings));
                    OnPropertyChanged(nameof(Width));
                    OnPropertyChanged(nameof(Height));
                    OnPropertyChanged(nameof(MinWidth));
                    OnPropertyChanged(nameof(MinHeight));

               }
          }

          public override void Dispose()
          {
               if (m_printElementVM != null)
               {
                    // The handler is removed before the element is disposed and released, so the
                    // element no longer refers to this cell.
                    m_printElementVM.PropertyChanged -= OnPrintElementViewModelPropertyChanged;
                    m_printElementVM.Dispose();
                    m_printElementVM = null;
               }
               base.Dispose();
          }

          /// <summary>
          /// Copies the cell's limits and size onto the given element, or does nothing when it is
          /// null.
          /// </summary>
          private void UpdateElementSize(PrintElementViewModel element)
          {
               if (element != null)
               {
                    // Only positive values are pushed, so a zero minimum or size on the cell
                    // leaves the element's value unchanged.
                    if (MinHeight > 0)
                         element.MinHeight = MinHeight;
                    if (MinWidth > 0)
                         element.MinWidth = MinWidth;
                    if (Width > 0 || Width == double.NaN)
                         element.Width = Width;
                    if (Height > 0 || Height == double.NaN)
                         element.Height = Height;
               }
          }
          #endregion
          #endregion
     }
}
