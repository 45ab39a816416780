/*
 * Small helpers for print layout: margin sums from a Thickness, and deep copies of print element
 * view models, flow documents and collections of cloneable items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using Common.Print.ViewModels.Standard;

namespace Common.Print.Data
{
    public static class PrintExtension
    {
        public static double MarginWidth(this Thickness t)
        {
            // For Thickness(10,5,10,5) this gives 20, and MarginHeight gives 10.
            return t.Right + t.Left;
        }

        public static double MarginHeight(this Thickness t)
        {
            return t.Bottom + t.Top;
        }

        public static Size MarginSize(this Thickness t)
        {
            return new Size(t.MarginWidth(), t.MarginHeight());
        }

        public static T GetPrintElementVMClone<T>(this T viewModel) where T : PrintElementViewModel
        {
            // Uses as, so a Clone result of another type gives null rather than an exception.
            return viewModel.Clone() as T;
        }

        public static FlowDocument DocClone(this FlowDocument document)
        {
            if (document != null)
            {
                var xamlDoc = new XmlDocument();
                // Copies by round trip: the document is saved as XAML text and loaded back as a
                // new FlowDocument.
                xamlDoc.LoadXml(System.Windows.Markup.XamlWriter.Save(document));
                return System.Windows.Markup.XamlReader.Load(new XmlNodeReader(xamlDoc)) as FlowDocument;
            }

            return null;
        }

        public static void AddRangeClone<T>(this ICollection<T> collection, IEnumerable<T> items) where T : ICloneable
        {
            if(collection == null)
                return;

            // Each item is added as its Clone result, with one AddRange call for a List and one
            // Add per item otherwise.
            if (collection is List<T>)
                (collection as List<T>).AddRange(items.Select(item => (T) item.Clone()));
            else
                foreach (var item in items)
                {
                    collection.Add((T) item.Clone());
                }
        }
    }
}
