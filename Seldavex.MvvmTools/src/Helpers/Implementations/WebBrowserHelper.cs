/*
 * Lets a WebBrowser's address be bound as a string through the attached Source property. Setting
 * Source navigates the browser. When a page finishes loading, its address is written back into
 * Source so the binding tracks where the browser actually is. A static flag set during that
 * write-back stops the change callback from starting a second navigation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    public class WebBrowserHelper
    {
        /// <summary>
        /// This is the default Source value, which the callback treats the same as null.
        /// </summary>
        private const string m_none = "";

        /// <summary>
        /// The flag is static, so it covers write-backs from every browser. It is true only inside
        /// the try block of WebBrowserOnLoadCompleted.
        /// </summary>
        private static bool m_writingBack;

        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof (string), typeof (WebBrowserHelper), new PropertyMetadata(m_none, PropertyChangedCallback)
            );

        private static void PropertyChangedCallback(DependencyObject dependencyObject,
                                                    DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            WebBrowser webBrowser = (WebBrowser) dependencyObject;
            if (webBrowser == null)
                return;
            if (m_writingBack)
                return;

            // Removing the handler before adding it keeps exactly one LoadCompleted handler on the
            // browser, however often Source changes.
            webBrowser.LoadCompleted -= WebBrowserOnLoadCompleted;

            string newValue = dependencyPropertyChangedEventArgs.NewValue as string;
            // A null or empty string clears the page. A string that is not an absolute address
            // is ignored.
            Uri uri;
            if (string.IsNullOrEmpty(newValue))
                webBrowser.Source = null;
            else if (Uri.TryCreate(newValue, UriKind.Absolute, out uri))
                webBrowser.Source = uri;
            webBrowser.LoadCompleted += WebBrowserOnLoadCompleted;
        }

        private static void WebBrowserOnLoadCompleted(object sender,
                                                      NavigationEventArgs navigationEventArgs)
        {
            // A load without an address leaves the bound value as it is.
            if (navigationEventArgs.Uri == null)
                return;

            // Writing the loaded address back lets the bound value follow links and redirects. A
            // written-back string does not make the callback navigate again.
            m_writingBack = true;
            try
            {
                SetSource((WebBrowser) sender, navigationEventArgs.Uri.ToString());
            }
            finally
            {
                m_writingBack = false;
            }
        }
        
        public static void SetSource(WebBrowser element,
                                          string value)
        {
            element.SetValue(SourceProperty, value);
        }

        public static string GetSource(WebBrowser element)
        {
            return (string) element.GetValue(SourceProperty);
        }
    }
}
