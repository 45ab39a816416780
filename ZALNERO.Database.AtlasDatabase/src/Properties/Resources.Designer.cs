namespace ZALNERO.Database.AtlasDatabase.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The part's strings (Properties/Resources.resx).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager => resourceManager ?? (resourceManager = new ResourceManager("ZALNERO.Database.AtlasDatabase.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string Info_SessionDeleted => ResourceManager.GetString("Info_SessionDeleted", Culture);

        internal static string Info_SessionSaved => ResourceManager.GetString("Info_SessionSaved", Culture);

        internal static string Info_SessionUpdated => ResourceManager.GetString("Info_SessionUpdated", Culture);
    }
}
