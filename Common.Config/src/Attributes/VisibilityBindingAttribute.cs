using System;
using Common.Config.Attributes;

namespace Common.Config.Attributes
{
    /// <summary>
    /// Attribute for defining binding paths for visibility bindings
    /// </summary>
    public class VisibilityBindingAttribute : Attribute
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VisibilityBindingAttribute"/> class. Also sets all needed properties.
        /// </summary>
        /// <param name="path">Bind path to visibility flag</param>
        /// <param name="inversed">Inversed logic. True when binding to path should result in visibility limited(No instead of Collapsed)</param>
        public VisibilityBindingAttribute(string path, bool inversed)
        {
            // Only Path and Inversed are set here; Paths and Expression stay null.
            Path = path;
            Inversed = inversed;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="VisibilityBindingAttribute"/> class. Inversed set to false, Path set to submited value.
        /// </summary>
        /// <param name="path">Bind path of visibility flag.</param>
        public VisibilityBindingAttribute(string path)
            : this(path, false)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="VisibilityBindingAttribute"/> class.
        /// </summary>
        /// <param name="paths">
        /// The bind paths for bindings.1..n is condition for boolean flags and must be true.n+1 is bind path for 
        /// property which will be used for visibility flag.
        /// </param>
        public VisibilityBindingAttribute(params string[] paths)
        {
            // A single path behaves like the one-argument form, leaving Paths and Expression null.
            if (paths.Length == 1)
            {
                // Path is set only for a single path; with several, Path stays null and Expression
                // takes the last entry.
                Path = paths[0];
            }
            else
            {
                // With no paths at all this size is -1 and the array creation throws.
                Paths = new string[paths.Length - 1];

                for (int i = 0; i < Paths.Length; i++)
                {
                    // Copies every entry but the last, e.g. ("A", "B", "Fn") gives Paths = {"A",
                    // "B"} and Expression = "Fn".
                    Paths[i] = paths[i];
                }

                Expression = paths[paths.Length - 1];
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the path of the bind path for visibility flag
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path
        { get; }

        /// <summary>
        /// Gets a value indicating whether this property is inversed.
        /// (If true then true value will result in limited visibility and false in visibility)
        /// </summary>
        /// <value>
        ///   <c>true</c> if inversed; otherwise, <c>false</c>.
        /// </value>
        public bool Inversed
        { get; }

        /// <summary>
        /// Bind path to boolean flag when binding with inherited converter
        /// </summary>
        public string[] Paths
        { get; }

        /// <summary>
        /// Name of function which will be called for inherited converter
        /// </summary>
        public string Expression
        { get; }

        #endregion
    }
}
