/*
 * Defines a print-layout element that shows one image file and can crop it. Source holds the file
 * path and CropRect holds the crop, and both are the only serialized state. Load asks for a file
 * when Source is empty and CanLoad is true, then UpdateImageSource resolves the path and puts the
 * bitmap in FullImageSource. Each change to FullImageSource or CropRect rebuilds ImageSource,
 * which the view shows and GetDefaultSize measures. Clone copies Source, loads, and only then
 * applies CropRect, so the crop is cut from the loaded bitmap.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

using Common.Interfaces.Configuration;
using Common.Localization.Properties;
using Common.SuiteTools;

using Common.Print.Views.Standard;
using Seldavex.MvvmTools.Helpers.Implementations;
using Microsoft.Win32;
using Control = System.Windows.Controls.Control;
using Seldavex.MvvmTools.Commands;
using static Seldavex.MvvmTools.Services.SeldavexServiceProvider;

namespace Common.Print.ViewModels.Standard;

[Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class PrintImageElementViewModel : PrintElementViewModel
{
    /// <summary>
    /// File pattern for the image entry of the open-file dialog's filter.
    /// </summary>
    private const string s_SupportedImageFiles = "*.bmp;*.png;*.jpg;*.jpeg;*.jpe;*.gif;*.ico;*.tiff;*.tif";

    private BitmapImage m_bitmapImage;
    private ImageSource m_imageSource;
    /// <summary>
    /// Read by UpdateCropedImage as fractions of the full bitmap's pixel size, so a value of 0 to 1
    /// on each side stays inside the image.
    /// </summary>
    private Rect? m_cropRect;

    private CroppedBitmap m_croppedBitmap;

    /// <summary>
    /// When false, Load leaves an empty Source empty instead of opening the file dialog.
    /// </summary>
    public bool CanLoad { get; set; } = true;
    private string m_filePath;

    public PrintImageElementViewModel()
    {
        Name = PrintModuleResources.CommonPictureHeader;
        GroupId = "General";

        ReloadImageCommand = new Command(ReloadImage);
    }

    [CloneIgnore]
    public override double? DefaultWidth => GetDefaultSize().Width;

    [CloneIgnore]
    public override double? DefaultHeight => GetDefaultSize().Height;

    /// <summary>
    /// Fits the image's aspect ratio into a box from 200 to DefaultHalfPageWidth wide, capping the
    /// height at the same limit. With a limit of 400, a 1000x500 image gives 400x200 and a 300x900
    /// image gives 300 wide, then a capped height of 400 and a width of about 133. The capped width
    /// can fall below 200. A 100x50 image is scaled up to 200x100.
    /// </summary>
    private Size GetDefaultSize()
    {
        // Gives a 200x150 placeholder box when no image is loaded.
        if (ImageSource == null)
            return new Size(200,150);

        Size size = default(Size);
        var ratio = ImageSource.Width / ImageSource.Height;

        size.Width = Math.Max(200, Math.Min(DefaultHalfPageWidth, ImageSource.Width));
        size.Height = size.Width / ratio;

        if (size.Height > DefaultHalfPageWidth)
        {
            size.Height = DefaultHalfPageWidth;
            size.Width = size.Height * ratio;
        }

        return size;
    }

    public Command ReloadImageCommand { get; }

    public BitmapImage FullImageSource
    {
        get => m_bitmapImage;
        set
        {
            // A crop is rebuilt only when a different, non-null bitmap is set.
            if (SetProperty(value, ref m_bitmapImage) && m_bitmapImage != null)
                UpdateCropedImage();
        }
    }

    /// <summary>
    /// Holds either the cropped bitmap or the full bitmap. The view and the default size both read
    /// it.
    /// </summary>
    public ImageSource ImageSource
    {
        get => m_imageSource;
        set => SetProperty(value, ref m_imageSource);
    }

    [JsonProperty]
    public virtual Rect? CropRect
    {
        get => m_cropRect;
        set
        {
            // Equals compares the nullable Rect values, so setting the same crop again neither
            // rebuilds the image nor raises a notification.
            if (Equals(value, m_cropRect))
                return;
            m_cropRect = value;
            // The image is rebuilt before the notification is raised, so listeners already see the
            // new ImageSource.
            UpdateCropedImage();
            OnPropertyChanged();
        }
    }

    [JsonProperty]
    public virtual string Source
    {
        get => m_filePath;
        set => SetProperty(value, ref m_filePath);
    }

    /// <summary>
    /// Loads Source into FullImageSource. If Source is empty, or the file can't be found by path or
    /// by name in the templates folder, the bitmap is cleared. A missing configuration returns
    /// early and keeps the current bitmap. Any exception is logged, and it is also shown to the
    /// user only when reportErrors is true, as ReloadImage passes.
    /// </summary>
    protected void UpdateImageSource(bool reportErrors = false)
    {
        try
        {
            if (string.IsNullOrEmpty(Source))
            {
                FullImageSource = null;
                return;
            }

            string sourcePath = Source;
            // If the stored path no longer exists, the same file name is tried in
            // DataPath\PrintTemplates, where LoadFile copies chosen images. For example, a missing
            // C:\Pics\logo.png is looked up as PrintTemplates\logo.png.
            if (!File.Exists(sourcePath))
            {
                var config = SuiteProps.Resolve<IConfiguration>();
                if (config == null)
                {
                    return;
                }

                sourcePath = Path.Combine(config.DataPath, "PrintTemplates", Path.GetFileName(sourcePath));
                if (!File.Exists(sourcePath))
                {
                    FullImageSource = null;
                    return;
                }
            }

            FullImageSource = BitmapHelper.LoadBitmapImage(sourcePath);
        }
        catch (Exception ex)
        {
            if (reportErrors)
                SuiteProps.WarningMessageBox(ex.Message + "\n\n" + Source);
            ErrorLogger.LogWithTime(ex.Source, $"File: {Source ?? "<empty>"}", ex.Message, ex.InnerException?.Message);
        }
    }

    /// <summary>
    /// Shows the dialog and copies the chosen file into the templates folder, replacing a file of
    /// the same name there. It then sets Source and returns true. It does not load the bitmap, so
    /// the caller must call UpdateImageSource. A cancelled dialog or a failed copy returns false
    /// and leaves Source unchanged.
    /// </summary>
    public virtual bool LoadFile()
    {
        OpenFileDialog sFileDialog = new OpenFileDialog
        {
            InitialDirectory = Path.Combine(SuiteProps.Configuration.DataPath, "PrintTemplates"),
            Filter = PrintModuleResources.PrintImageElementFileExtAllImages + $"|{s_SupportedImageFiles}" +
                     $"|{PrintModuleResources.PrintImageElementFileExtAllFiles} (*.*)|*.*",
            Multiselect = false,
            Title = PrintModuleResources.PrintImageElementFileSelectionTitle
        };

        if (sFileDialog.ShowDialog() != true)
            return false;

        try
        {
            var sourcePath = Path.GetFullPath(sFileDialog.FileName);
            var tempPath = Path.GetFullPath(Path.Combine(SuiteProps.Configuration.DataPath, "PrintTemplates",
                sFileDialog.SafeFileName));
            // The paths are compared without case. Copying is skipped when the chosen file already
            // is the templates copy, because File.Copy throws when the source and target are the
            // same file.
            if (!sourcePath.Equals(tempPath, StringComparison.CurrentCultureIgnoreCase))
            {
                File.Copy(sourcePath, tempPath, true);
            }
        }
        catch (Exception ex)
        {
            SuiteProps.WarningMessageBox(ex.Message);
            ErrorLogger.LogWithTime(ex.Source, ex.Message, ex.InnerException?.Message);
            return false;
        }
        try
        {
            // Source keeps the path the user picked, not the copy. The copy is found by the
            // fallback in UpdateImageSource.
            Source = sFileDialog.FileName;
            return true;
        }
        catch (Exception sEx)
        {
            SuiteProps.WarningMessageBox(sEx.Message);
            ErrorLogger.LogWithTime(sEx.Source, sEx.Message, sEx.InnerException?.Message);
        }

        return false;
    }

    /// <summary>
    /// The result of LoadFile is ignored, and UpdateImageSource runs either way without showing
    /// errors. The settings view is built only once, and never while printing.
    /// </summary>
    public override bool Load(bool printing)
    {
        base.Load(printing);

        if (string.IsNullOrEmpty(Source) && CanLoad)
        {
            LoadFile();
        }

        UpdateImageSource();

        Content = new PrintImageElementView(this);
        if (SettingsView == null && !printing)
            SettingsView = CreateSettingsView();

        return true;
    }

    protected virtual Control CreateSettingsView() => new PrintImageElementSettingsView(this);

    /// <summary>
    /// Scales the fractional crop into pixels and truncates each value. For example, a crop of
    /// (0.25, 0.1, 0.5, 0.8) on a 1000x600 bitmap gives Int32Rect(250, 60, 500, 480). If building
    /// the cropped bitmap throws, the error is logged and ImageSource keeps its previous value.
    /// </summary>
    private void UpdateCropedImage()
    {
        if (FullImageSource == null)
        {
            return;
        }
        try
        {
            if (CropRect != null)
            {
                Int32Rect rect = new Int32Rect((int)(CropRect.Value.Left * FullImageSource.PixelWidth),
                                               (int)(CropRect.Value.Top * FullImageSource.PixelHeight),
                                               (int)(CropRect.Value.Width * FullImageSource.PixelWidth),
                                               (int)(CropRect.Value.Height * FullImageSource.PixelHeight));
                m_croppedBitmap = new CroppedBitmap(FullImageSource, rect);
                ImageSource = m_croppedBitmap;
            }
            else
            {
                ImageSource = FullImageSource;
            }
        }
        catch (Exception sEx)
        {
            ErrorLogger.LogWithTime(sEx.Source.ToString(), sEx.Message, sEx.StackTrace);
        }
    }

    public override object Clone()
    {
        var clone = new PrintImageElementViewModel();
        this.CloneTo(clone);
        clone.Source = Source;
        clone.Load(false);
        // CropRect is set after Load so that its setter crops the bitmap that Load has just
        // loaded.
        clone.CropRect = CropRect;
        return clone;
    }

    /// <summary>
    /// Choosing a new file clears the crop, which first rebuilds from the old bitmap. The new file
    /// is then loaded with errors shown to the user.
    /// </summary>
    private void ReloadImage()
    {
        if (LoadFile())
        {
            CropRect = null;
            UpdateImageSource(true);
        }
    }
}
