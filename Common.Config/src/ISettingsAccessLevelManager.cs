using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Config
{
    /// <summary>
    /// Holds access levels keyed first by class name, then by property name.
    /// </summary>
    internal interface ISettingsAccessLevelManager
    {
        #region Properties

        /// <summary>
        /// All access levels for all settings
        /// </summary>
        Dictionary<string, Dictionary<string, AccessLevel>> AccessLevels { get; }
        #endregion
        #region Methods

        /// <summary>
        /// Returns the level stored for the class and property; defaultAccessLevel is optional and
        /// may be null.
        /// </summary>
        AccessLevel GetAccessLevel(string className, string propertyName, AccessLevel? defaultAccessLevel = null);
        /// <summary>
        /// Set access level of submited property in given class
        /// </summary>
        /// <param name="className">Name of class in which property is defined</param>
        /// <param name="propertyName">Name of property itself</param>
        /// <param name="accesslevel">New access level for property</param>
        void SetAccessLevel(string className, string propertyName, AccessLevel accesslevel);

        /// <summary>
        /// Save all in config file
        /// </summary>
        void Save();

        #endregion
    }
}
