namespace Common.Interfaces.Enums
{
    /// <summary>
    /// The release channels available
    /// </summary>
    public static class ReleaseChannelExtensions
    {
        /// <summary>
        /// Gets the name of the release channel
        /// </summary>
        /// <param name="rc">Release channel</param>
        /// <returns>Name of the </returns>
        public static string ToName(this ReleaseChannel rc)
        {
            // Special handling on pre release
            if (rc == ReleaseChannel.PreRelease)
            {
                // Upper-casing the enum name would give "PRERELEASE", so the hyphenated name is
                // returned directly.
                return "PRE-RELEASE";
            }

            // Uses the enum name, so renaming a value changes the displayed text.
            return rc.ToString().ToUpper();
        }
    }
}
