using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Seldavex.MvvmTools.Extensions;
using Image = System.Windows.Controls.Image;
using Size = System.Windows.Size;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class BitmapHelper
    {
        /// <summary>
        /// Frees the GDI handle returned by Bitmap.GetHbitmap, which the garbage collector does not
        /// release.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        public static BitmapSource BitmapToBitmapSource(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            IntPtr hBitmap = IntPtr.Zero;
            // Serialises GetHbitmap calls on the same Bitmap across threads, since a GDI+ Bitmap
            // cannot be used by two threads at once.
            lock (bitmap)
            {
                try
                {
                    hBitmap = bitmap.GetHbitmap();
                    if (hBitmap == IntPtr.Zero)
                        return null;

                    // The BitmapSource copies the pixels, so the handle can be deleted in finally
                    // even on this return path.
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    if (hBitmap != IntPtr.Zero)
                        DeleteObject(hBitmap);
                }
            }
        }

        public static Bitmap BitmapSourceToBitmap(BitmapSource bitmapSource)
        {
            if (bitmapSource == null)
            {
                return null;
            }

            // Left open: a Bitmap built from a stream needs that stream for its whole lifetime.
            var outStream = new MemoryStream();
            BitmapEncoder enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapSource));
            enc.Save(outStream);
            return new Bitmap(outStream);
        }

        public static Bitmap BytesToBitmap(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            // The stream stays referenced by the Bitmap and is therefore not disposed.
            return new Bitmap(new MemoryStream(bytes));
        }

        public static byte[] BitmapToBytes(Bitmap bitmap, ImageFormat imageFormat = null, int jpegQuality = 90)
        {
            if (bitmap == null)
            {
                return null;
            }
            if (imageFormat == null)
            {
                // A null format means BMP.
                imageFormat = ImageFormat.Bmp;
            }

            using (var stream = new MemoryStream())
            {
                // Re-encodes with the quality setting only when the source is not already JPEG; a
                // JPEG source is saved with default encoder settings.
                if (imageFormat.Equals(ImageFormat.Jpeg) && !bitmap.RawFormat.Equals(ImageFormat.Jpeg))
                {
                    var encParams = new EncoderParameters(1);
                    encParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)jpegQuality);
                    // Prefers the built-in GDI+ JPEG encoder and falls back to any encoder for the
                    // JPEG format.
                    ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.FormatID == ImageFormat.Jpeg.Guid && e.Flags.HasFlag(ImageCodecFlags.Builtin));
                    if (jpegCodec == null)
                    {
                        jpegCodec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.FormatID == ImageFormat.Jpeg.Guid);
                    }
                    bitmap.Save(stream, jpegCodec, encParams);
                }
                else
                {
                    bitmap.Save(stream, imageFormat);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The load bitmap image.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// The <see cref="BitmapImage"/>.
        /// </returns>
        public static BitmapImage LoadBitmapImage(string path)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole file during EndInit, so the file is not held open afterwards;
            // Freeze lets the image be used from other threads.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            // The path must be absolute, otherwise the Uri constructor throws.
            bitmap.UriSource = new Uri(path, UriKind.Absolute);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// The stream to bitmap image.
        /// </summary>
        /// <param name="stream">
        /// The stream.
        /// </param>
        /// <returns>
        /// The <see cref="BitmapImage"/>.
        /// </returns>
        public static BitmapImage StreamToBitmapImage(Stream stream)
        {
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = stream;
            // OnLoad decodes the stream during EndInit, so the caller may dispose it straight
            // after; it must be positioned at the start of the image.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            bitmapImage.Freeze();
            return bitmapImage;
        }

        /// <summary>
        /// The bytes to bitmap image.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The <see cref="BitmapImage"/>.
        /// </returns>
        public static BitmapImage BytesToBitmapImage(byte[] data)
        {
            // Null or empty data yields null rather than a decode exception.
            if (data == null || data.Length == 0)
            {
                return null;
            }
            using (var stream = new MemoryStream(data))
            {
                return StreamToBitmapImage(stream);
            }
        }

        /// <summary>
        /// The bytes to control image.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The <see cref="Image"/>.
        /// </returns>
        public static Image BytesToControlImage(byte[] data)
        {
            var bitmapImage = BytesToBitmapImage(data);
            if (bitmapImage == null)
            {
                return null;
            }
            return new Image { Source = bitmapImage };
        }

        /// <summary>
        /// The bitmap to bitmap image.
        /// </summary>
        /// <param name="bitmap">
        /// The bitmap.
        /// </param>
        /// <returns>
        /// The <see cref="BitmapImage"/>.
        /// </returns>
        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            // This approach will suffice to fix the out of memory "object in use" error
            using (var outStream = new MemoryStream())
            {
                bitmap.Save(outStream, ImageFormat.Bmp);
                // Rewound so the decoder sees the image from its first byte.
                outStream.Position = 0;
                return StreamToBitmapImage(outStream);
            }
        }

        /// <summary>
        /// The bitmap image to bitmap.
        /// </summary>
        /// <param name="bitmapImage">
        /// The bitmap image.
        /// </param>
        /// <returns>
        /// The <see cref="Bitmap"/>.
        /// </returns>
        public static Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
        {
            if (bitmapImage == null)
            {
                return null;
            }
            using (var outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                var bitmap = new Bitmap(outStream);
                // Copied so the returned Bitmap does not depend on outStream, which the using
                // block disposes.
                return new Bitmap(bitmap);
            }
        }

        /// <summary>
        /// The bitmap to control image.
        /// </summary>
        /// <param name="bitmap">
        /// The bitmap.
        /// </param>
        /// <returns>
        /// The <see cref="Image"/>.
        /// </returns>
        public static Image BitmapToControlImage(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }
            var bitmapImage = BitmapToBitmapImage(bitmap);
            if (bitmapImage == null)
            {
                return null;
            }
            return new Image { Source = bitmapImage };
        }

        /// <summary>
        /// The load bitmap unlocked.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// The <see cref="Bitmap"/>.
        /// </returns>
        public static Bitmap LoadBitmapUnlocked(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            // Reading the bytes first keeps the file unlocked; a Bitmap opened from a path keeps
            // the file locked until disposed.
            var bytes = File.ReadAllBytes(path);
            var ms = new MemoryStream(bytes);
            return new Bitmap(ms);
        }

        /// <summary>
        /// The to jpeg.
        /// </summary>
        /// <param name="bitmap">
        /// The bitmap.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="quality">
        /// The quality.
        /// </param>
        public static void SaveAsJpeq(Bitmap bitmap, string path, int quality = 90)
        {
            // Same quality handling as BitmapToBytes: a JPEG source is saved without a quality
            // setting.
            if (!bitmap.RawFormat.Equals(ImageFormat.Jpeg))
            {
                var encParams = new EncoderParameters(1);
                encParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                ImageCodecInfo jpegCodec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(e => e.FormatID == ImageFormat.Jpeg.Guid && e.Flags.HasFlag(ImageCodecFlags.Builtin));
                if (jpegCodec == null)
                {
                    jpegCodec = ImageCodecInfo.GetImageEncoders().FirstOrDefault(x => x.FormatID == ImageFormat.Jpeg.Guid);
                }
                bitmap.Save(path, jpegCodec, encParams);
            }
            else
            {
                bitmap.Save(path, ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// The ui element to bitmap stream.
        /// </summary>
        /// <param name="uiElement">
        /// The ui Element.
        /// </param>
        /// <param name="width">
        /// The width.
        /// </param>
        /// <param name="height">
        /// The height.
        /// </param>
        /// <param name="encoder">
        /// The encoder.
        /// </param>
        /// <returns>
        /// The <see cref="MemoryStream"/>.
        /// </returns>
        public static MemoryStream UIElementToBitmapStream(UIElement uiElement, int width = 640, int height = 480, BitmapEncoder encoder = null)
        {
            var area = new Size(width, height);
            // Measure and Arrange give the element a layout of width by height before rendering.
            uiElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            uiElement.Arrange(new Rect(area));
            uiElement.UpdateLayout();

            // Ratio of 300 DPI to WPF's 96 units per inch; the default 640 x 480 renders as 2000 x
            // 1500 pixels.
            var scale = 300.0 / 96;

            var rtb = new RenderTargetBitmap(
                ((int)(area.Width * scale)),
                ((int)(area.Height * scale)),
                300, // http://stackoverflow.com/questions/20155763/render-a-uielement-in-wpf-to-image
                300, // http://stackoverflow.com/questions/20155763/render-a-uielement-in-wpf-to-image
                PixelFormats.Pbgra32);
            rtb.Render(uiElement);

            // Afterwards the element is measured and arranged at zero size.
            uiElement.Measure(new Size());
            uiElement.Arrange(new Rect());
            uiElement.UpdateLayout();

            var stream = new MemoryStream();
            // PNG is used when no encoder is given; an encoder instance can be saved only once, so
            // pass a fresh one.
            encoder = encoder ?? new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)rtb));
            encoder.Save(stream);
            // Rewound so callers read the encoded image from the start; the caller owns and
            // disposes the stream.
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// The ui element to bitmap.
        /// </summary>
        /// <param name="uiElement">
        /// The ui Element.
        /// </param>
        /// <param name="width">
        /// The width.
        /// </param>
        /// <param name="height">
        /// The height.
        /// </param>
        /// <param name="encoder">
        /// The encoder.
        /// </param>
        /// <returns>
        /// The <see cref="Bitmap"/>.
        /// </returns>
        public static Bitmap UIElementToBitmap(UIElement uiElement, int width = 640, int height = 480, BitmapEncoder encoder = null)
        {
            var stream = UIElementToBitmapStream(uiElement, width, height, encoder);
            // The stream is not disposed because the Bitmap reads from it for its lifetime.
            return new Bitmap(stream);
        }

        /// <summary>
        /// The extract associated icon.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// The <see cref="Icon"/>.
        /// </returns>
        public static Icon ExtractAssociatedIcon(string path)
        {
            var sb = new System.Text.StringBuilder(260); sb.Append(path);
            var hIcon = NativeWindowsHelper.ExtractAssociatedIcon(IntPtr.Zero, sb, out ushort index);
            if (hIcon != IntPtr.Zero)
            {
                try
                {
                    using (var icon = Icon.FromHandle(hIcon))
                    {
                        return (Icon)icon.Clone();
                    }
                }
                finally
                {
                    DestroyIcon(hIcon);
                }
            }
            return null;
        }

        /// <summary>
        /// The icon to image source.
        /// </summary>
        /// <param name="icon">
        /// The icon.
        /// </param>
        /// <returns>
        /// The <see cref="ImageSource"/>.
        /// </returns>
        public static ImageSource IconToImageSource(Icon icon)
        {
            if (icon == null)
            {
                return null;
            }

            // Copies the icon's pixels, so the result stays valid after the Icon is disposed.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                System.Windows.Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }

        public static string GetImageFileExtensions(bool singlePerCodec = false)
        {
            string filter = string.Empty;
            // One entry per image format; FilenameExtension is a semicolon-separated list such as
            // "*.BMP;*.DIB;*.RLE".
            var codecs = ImageCodecInfo.GetImageEncoders().DistinctBy(e => e.FormatID);
            foreach (var codec in codecs)
            {
                if (!string.IsNullOrEmpty(filter))
                {
                    filter += ";";
                }
                if (singlePerCodec)
                {
                    // Keeps only the first pattern, for example "*.BMP" from that list.
                    filter += codec.FilenameExtension.Split(';')[0];
                }
                else
                {
                    filter += codec.FilenameExtension;
                }
            }
            // The whole result is lowercased, separators included.
            return filter.ToLowerInvariant();
        }

        /// <summary>
        ///   The standard image file filters.
        /// </summary>
        /// <returns>
        ///   The <see cref="string"/>.
        /// </returns>
        public static IList<string> GetImageFileFilters(bool singlePerCodec = false, bool hideExtensions = false)
        {
            var codecs = ImageCodecInfo.GetImageEncoders().DistinctBy(e => e.FormatID);
            IList<string> result = new List<string>();
            foreach (var codec in codecs)
            {
                string ext = codec.FilenameExtension.ToLowerInvariant();
                if (singlePerCodec)
                {
                    ext = ext.Split(';')[0];
                }
                if (hideExtensions)
                {
                    // Entries have the "description|patterns" shape of a file dialog Filter;
                    // hideExtensions leaves the patterns out of the visible description.
                    result.Add(codec.FormatDescription + "|" + ext);
                }
                else
                {
                    // For example "BMP (*.bmp;*.dib;*.rle)|*.bmp;*.dib;*.rle"; only the patterns
                    // are lowercased.
                    result.Add((codec.FormatDescription + " (" + ext + ")") + "|" + ext);
                }
            }
            return result;
        }

        /// <summary>
        /// The standard image file filters.
        /// </summary>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <param name="singlePerCodec">
        /// The single Per Codec.
        /// </param>
        /// <param name="hideExtensions">
        /// The hide Extensions.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public static int GetImageFileFilters(out string filter, bool singlePerCodec = false, bool hideExtensions = false)
        {
            var filters = GetImageFileFilters(singlePerCodec, hideExtensions);
            // Joining with "|" yields one Filter string; the return value is the number of
            // description/pattern pairs.
            filter = string.Join("|", filters);
            return filters.Count;
        }

        /// <summary>
        /// The image format from file extension.
        /// Most codec machine names are the same as the file extension.
        /// Example: *.png files are handled by a codec whose MimeType is image/png.
        /// This doesn't work out for formats like JPEG (*.jpg), Exif (*.jpe), and TIF (*.tif).
        /// These are handled by image/jpeg, image/exif, and image/tiff, respectively.
        /// </summary>
        /// <param name="ext">
        /// The ext.
        /// </param>
        /// <returns>
        /// The <see cref="ImageFormat"/>.
        /// </returns>
        public static ImageFormat ImageFormatFromFileExtension(string ext)
        {
            bool nt(string e)
            {
                // Case-insensitive substring match, so "jpg", ".JPG" and "*.jpeg" all match; the
                // first test that matches wins.
                return ext.IndexOf(e, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            if (nt("jpg") || nt("jpe") || nt("jfif"))
            {
                return ImageFormat.Jpeg;
            }
            if (nt("png"))
            {
                return ImageFormat.Png;
            }
            if (nt("bmp") || nt("rle") || nt("dib"))
            {
                return ImageFormat.Bmp;
            }
            if (nt("gif"))
            {
                return ImageFormat.Gif;
            }
            if (nt("tif"))
            {
                return ImageFormat.Tiff;
            }
            if (nt("wmf"))
            {
                return ImageFormat.Wmf;
            }
            if (nt("emf"))
            {
                return ImageFormat.Emf;
            }
            if (nt("ico"))
            {
                return ImageFormat.Icon;
            }
            if (nt("exif"))
            {
                return ImageFormat.Exif;
            }

            // Otherwise the first encoder whose extension list contains ext decides; an empty ext
            // matches the first encoder, and no match returns null.
            var codecs = ImageCodecInfo.GetImageEncoders();
            var codec = codecs.FirstOrDefault(c => c.FilenameExtension.IndexOf(ext, StringComparison.OrdinalIgnoreCase) >= 0);
            if (codec == null)
            {
                return null;
            }
            return new ImageFormat(codec.FormatID);
        }
    }
}
