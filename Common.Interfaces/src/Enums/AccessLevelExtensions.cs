using System;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Extension methods for the <seealso cref="AccessLevel"/> enums
    /// </summary>
    public static class AccessLevelExtensions
    {
        /// <summary>
        /// Checks if a access level can modify another user
        /// </summary>
        /// <param name="l">The current level to use</param>
        /// <returns>True if the current login level can modify other user's properities</returns>
        public static bool CanModifyUser(this AccessLevel l)
        {
            // These checks compare enum values, so they depend on the declared order of
            // AccessLevel.
            return l >= AccessLevel.Supervisor;
        }

        /// <summary>
        /// Checks if an access level can create users
        /// </summary>
        /// <param name="l">The current level to use</param>
        /// <returns>True if current login level can create other users</returns>
        public static bool CanCreateUsers(this AccessLevel l)
        {
            // Administrator is allowed even if it is declared below Supervisor.
            return l == AccessLevel.Administrator || l >= AccessLevel.Supervisor;
        }

        /// <summary>
        /// Checks if a access level can perform calibrations
        /// </summary>
        /// <param name="l">The current level to use</param>
        /// <returns>True if the user can do calibrations</returns>
        public static bool CanCalibrate(this AccessLevel l)
        {
            return l >= AccessLevel.Calibrator;
        }

        /// <summary>
        /// Checks if a access level can load claibrations
        /// </summary>
        /// <param name="l">The current level to use</param>
        /// <returns>True if the user can do load calibrations</returns>
        public static bool CanLoadCalibration(this AccessLevel l)
        {
            // Loading calibrations needs Technician level, which is lower than the Calibrator level
            // needed to make or delete them.
            return l >= AccessLevel.Technician;
        }

        /// <summary>
        /// Checks if a access level can delete claibrations
        /// </summary>
        /// <param name="l">The current level to use</param>
        /// <returns>True if the user can do delete calibrations</returns>
        public static bool CanDeleteCalibration(this AccessLevel l)
        {
            return l >= AccessLevel.Calibrator;
        }

        /// <summary>
        /// Checks if a access level can change access levels
        /// </summary>
        /// <param name="l">The current level to use</param>
        /// <returns>True if the user can do change access level</returns>
        public static bool CanChangeAccess(this AccessLevel l)
        {
            return l >= AccessLevel.Supervisor;
        }

        /// <summary>
        /// Checks if an access level can supervise fits or read
        /// </summary>
        /// <param name="l">The current level to use</param>
        /// <returns>True if the user can supervise</returns>
        public static bool CanSupervise(this AccessLevel l)
        {
            return l >= AccessLevel.Supervisor;
        }

        /// <summary>
        /// Check if user can manage diagility
        /// </summary>
        /// <param name="l">The user access level</param>
        /// <returns>True if user can manage</returns>
        public static bool CanManage(this AccessLevel l)
        {
            return l >= AccessLevel.Administrator;
        }

        /// <summary>
        /// Gets the minimum of two levels
        /// </summary>
        /// <param name="l">The first access level</param>
        /// <param name="l2">The second access level</param>
        /// <returns>The access level with the least priviliges</returns>
        public static AccessLevel Min(this AccessLevel l, AccessLevel l2)
        {
            // Compares the raw integers, so a lower number means fewer rights.
            return (AccessLevel)Math.Min((int)l, (int)l2);
        }

        /// <summary>
        /// Gets the maximum of two levels
        /// </summary>
        /// <param name="l">The first access level</param>
        /// <param name="l2">The second access level</param>
        /// <returns>The access level with the most priviliges</returns>
        public static AccessLevel Max(this AccessLevel l, AccessLevel l2)
        {
            return (AccessLevel)Math.Max((int)l, (int)l2);
        }
    }
}
