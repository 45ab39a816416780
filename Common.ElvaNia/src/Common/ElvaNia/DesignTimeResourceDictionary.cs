/*
 * Loads a resource dictionary only inside a designer: setting DesignTimeSource assigns the base
 * Source when the design-mode default is true, and otherwise the value is only stored.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Common.ElvaNia
{
    public class DesignTimeResourceDictionary : ResourceDictionary
    {
        private string designTimeSource;

        public string DesignTimeSource
        {
            get { return designTimeSource; }

            set
            {
                designTimeSource = value;
                if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
                    base.Source = new Uri(designTimeSource);
            }
        }

        /// <summary>
        /// Hides the inherited Source so that any direct use throws and callers go through
        /// DesignTimeSource.
        /// </summary>
        public new Uri Source
        {
            get { throw new Exception("Use DesignTimeSource instead Source!"); }
            set { throw new Exception("Use DesignTimeSource instead Source!"); }
        }
    }
}
