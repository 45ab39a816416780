using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public static class RtfHelper
    {
        public static void CopyDocumentProperties(FlowDocument from, FlowDocument to)
        {
            if(from == null || to == null)
            {
                return;
            }

            // Copy Paragraph properties
            try
            {
                // Only document-level formatting is copied; blocks are not touched. Any failure is
                // ignored, leaving the properties copied so far in place.
                to.Foreground = from.Foreground;
                to.Background = from.Background;
                to.FontFamily = from.FontFamily;
                to.FontStyle = from.FontStyle;
                to.FontWeight = from.FontWeight;
                to.FontSize = from.FontSize;
                to.FontStretch = from.FontStretch;
                to.TextEffects = from.TextEffects;
                to.TextAlignment = from.TextAlignment;
                to.FlowDirection = from.FlowDirection;
                to.LineHeight = from.LineHeight;
                to.LineStackingStrategy = from.LineStackingStrategy;
                to.ColumnWidth = from.ColumnWidth;
                to.ColumnGap = from.ColumnGap;
                to.ColumnGap = from.ColumnGap;
            }
            catch (Exception)
            {
            }
        }

        public static void Merge(FlowDocument document, FlowDocument mergedDocument)
        {
            // move the mergedDocument Blocks to the new DTO Document
            foreach (Block block in mergedDocument.Blocks.ToList())
            {
                document.Blocks.Add(block);
            }
        }

        public static void Merge(FlowDocument document, String rtf)
        {
            if (document == null || String.IsNullOrEmpty(rtf))
            {
                return;
            }

            // The RTF is loaded into a temporary document so that only its blocks, and not its
            // properties, are appended.
            var tmp = new FlowDocument();
            SetRtf(rtf, tmp);
            Merge(document, tmp);
        }

        /// <summary>
        /// Convert a rft (rich text) string to plain string representation.
        /// </summary>
        /// <param name="rtfString"></param>
        /// <returns></returns>
        public static String RtfToPlain(String rtfString)
        {
            if (String.IsNullOrEmpty(rtfString))
            {
                return null;
            }

            FlowDocument doc = new FlowDocument();
            TextRange textRange = new TextRange(doc.ContentStart, doc.ContentEnd);
            // The RTF is read as UTF-8 bytes, so non-ASCII text must already be RTF-escaped or be
            // stored as UTF-8.
            using (MemoryStream rtfMemoryStream = new MemoryStream(Encoding.UTF8.GetBytes(rtfString)))
            {
                textRange.Load(rtfMemoryStream, DataFormats.Rtf);
                return textRange.Text;
            }
        }

        /// <summary>
        /// Ebnale simple conversion between raw text and byte array (utf-8).
        /// </summary>
        public static byte[] ToBytes(String text)
        {
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Enable simple conversion from byte array (utf-8) to raw text.
        /// </summary>
        public static String ToString(byte[] bytes)
        {
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Copy the items of source FlowDocument to target.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public static void Copy(FlowDocument source, FlowDocument target)
        {
            // The target is cleared first, and the source document ends up empty because its
            // blocks are moved, not cloned.
            target.Blocks.Clear();
            Merge(target, source);
        }

        /// <summary>
        /// Copy the portion representing by start and end to target from start to end.
        /// </summary>
        /// <param name="sourceStart"></param>
        /// <param name="sourceEnd"></param>
        /// <param name="targetStart"></param>
        /// <param name="targetEnd"></param>
        public static void Copy(TextPointer sourceStart, TextPointer sourceEnd, TextPointer targetStart, TextPointer targetEnd = null)
        {
            TextRange sourceRange = new TextRange(sourceStart, sourceEnd);
            // When no end is given, the target range is empty and the content is inserted at
            // targetStart instead of replacing anything.
            TextRange targetRange = new TextRange(targetStart, targetEnd ?? targetStart);
            Copy(sourceRange, targetRange);
        }

        /// <summary>
        /// Copy the source range to the target one.
        /// </summary>
        /// <param name="sourceRange"></param>
        /// <param name="targetRange"></param>
        public static void Copy(TextRange sourceRange, TextRange targetRange)
        {
            using (var stream = new MemoryStream())
            {
                sourceRange.Save(stream, DataFormats.Rtf);
                // The stream must be rewound after saving, or loading reads from its end and finds
                // nothing.
                stream.Position = 0;
                targetRange.Load(stream, DataFormats.Rtf);
            }
        }

        /// <summary>
        /// Get the specified TextRange portion of RTF text as a bytes array (UTF8).
        /// </summary>
        /// <param name="textRange"></param>
        /// <returns></returns>
        public static byte[] GetBytes(TextRange textRange)
        {
            if (textRange == null)
            {
                return null;
            }

            using (var stream = new MemoryStream())
            {
                textRange.Save(stream, DataFormats.Rtf);
                var bytes = new Byte[stream.Length];
                stream.Position = 0;
                // The whole stream is read into an array of its full length. The returned byte
                // count is not used.
                var count = stream.Read(bytes, 0, (int)stream.Length);
                return bytes;
            }
        }

        /// <summary>
        /// Get bytes array representing RTF text data (utf8) bounded by start and end.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static byte[] GetBytes(TextPointer start, TextPointer end)
        {
            return GetBytes(new TextRange(start, end));
        }

        /// <summary>
        /// Get byte reprensetation (utf8) of the complete document.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static byte[] GetBytes(FlowDocument document)
        {
            return document == null ? null : GetBytes(document.ContentStart, document.ContentEnd);
        }

        /// <summary>
        /// Convert the specified UTF8 bytes array representation to a Unicode string.
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static String GetRtf(byte[] bytes)
        {
            return ToString(bytes);
        }

        /// <summary>
        /// Get the rtf representation of the document bounded by specified range.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static String GetRtf(TextPointer start, TextPointer end)
        {
            return GetRtf(GetBytes(start, end));
        }

        /// <summary>
        /// Get the rtf representation of the document bounded by specified range.
        /// </summary>
        /// <param name="textRange"></param>
        /// <returns></returns>
        public static String GetRtf(TextRange textRange)
        {
            // Throws on a null range, unlike the FlowDocument and TextPointer overloads.
            return GetRtf(GetBytes(textRange.Start, textRange.End));
        }

        /// <summary>
        /// Convert the specified document to a RTF representation.
        /// </summary>
        /// <param name="document"></param>
        /// <returns></returns>
        public static String GetRtf(FlowDocument document)
        {
            return document == null ? null : GetRtf(document.ContentStart, document.ContentEnd);
        }

        /// <summary>
        /// Either set the contents of textbox from a byte array containing RTF data, or set text to empty string if array is null.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="textRange"></param>
        public static void SetBytes(byte[] bytes, TextRange textRange)
        {
            if (textRange == null)
            {
                return;
            }

            if (bytes == null)
            {
                // Null bytes clear the range. An empty array is loaded as RTF, unlike the
                // FlowDocument overload, which clears.
                textRange.Text = String.Empty;
                return;
            }

            using (var stream = new MemoryStream(bytes))
            {
                stream.Position = 0;
                try
                {
                    // If the range cannot load RTF, nothing changes and no error is raised.
                    if (textRange.CanLoad(DataFormats.Rtf))
                    {
                        textRange.Load(stream, DataFormats.Rtf);
                    }
                }
                catch (Exception)
                {
                    // On a load error the range is emptied first, then the error is rethrown, so
                    // the caller never sees half-loaded content.
                    textRange.Text = String.Empty;
                    throw;
                }
            }
        }

        /// <summary>
        /// Either set the contents of textbox from a byte array containing RTF data, or set text to empty string if array is null.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public static void SetBytes(byte[] bytes, TextPointer start, TextPointer end)
        {
            SetBytes(bytes, new TextRange(start, end));
        }

        /// <summary>
        /// Set the TextBlock contents (FlowDocument) with the given array of UTF-8 bytes, representing the RTF.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="document"></param>
        public static void SetBytes(byte[] bytes, FlowDocument document)
        {
            if (document == null)
            {
                return;
            }

            // Null or empty input clears the document instead of loading an empty RTF stream.
            if (bytes == null || bytes.Length == 0)
            {
                document.Blocks.Clear();
                return;
            }

            try
            {
                SetBytes(bytes, document.ContentStart, document.ContentEnd);
            }
            catch (Exception)
            {
                // The document is left empty before the error is passed on.
                document.Blocks.Clear();
                throw;
            }
        }

        /// <summary>
        /// Convert an rtf (rich text) string to FlowDocument.
        /// </summary>
        /// <param name="rtfString">RFT string to convert</param>
        /// <param name="document">Document into which to convert.</param>
        /// <returns>Returns the document which contains the RTF text.</returns>
        public static FlowDocument SetRtf(String rtfString, FlowDocument document)
        {
            var bytes = ToBytes(rtfString);
            SetBytes(bytes, document);
            return document;
        }

        /// <summary>
        /// Set the FlowDocument contents based on the specified RTF text bounded by from start to end.
        /// If end is null the complete document is replaced.
        /// </summary>
        /// <param name="rtfText"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        public static void SetRtf(String rtfText, TextPointer start, TextPointer end = null)
        {
            // When end is null the range is empty, so the RTF is inserted at start without
            // replacing anything.
            SetBytes(ToBytes(rtfText), new TextRange(start, end ?? start));
        }

        /// <summary>
        /// Replace RTF text related to the specified TextRange.
        /// </summary>
        /// <param name="rtfText"></param>
        /// <param name="textRange"></param>
        public static void SetRtf(String rtfText, TextRange textRange)
        {
            SetBytes(ToBytes(rtfText), textRange);
        }
    }
}
