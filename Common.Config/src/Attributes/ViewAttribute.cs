using System;
using System.Collections.Generic;
using Common.Config.Attributes;

namespace Common.Config.Attributes
{
    /// <summary>
    /// Attribute for telling desktop wich view should be used for setting. 
    /// Needed parameters for some types during construction are given in <paramref name="parameters"/>
    /// </summary>
    public class ViewAttribute : Attribute
    {
        #region Constructor

        /// <summary>
        /// Default constuctor
        /// </summary>
        /// <param name="viewType">Type of view to use</param>
        /// <param name="parameters">Parameter for construction of view</param>
        public ViewAttribute(ViewType viewType, params object[] parameters)
        {
            // Parameters keeps the params array as given, so its meaning depends on the ViewType.
            ViewType = viewType;
            // With no extra arguments this is an empty list, not null.
            Parameters = parameters;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Type of view used
        /// </summary>
        public ViewType ViewType { get; }

        /// <summary>
        /// Parameters used by view during construction
        /// </summary>
        public IList<object> Parameters { get; }

        #endregion
    }
}
