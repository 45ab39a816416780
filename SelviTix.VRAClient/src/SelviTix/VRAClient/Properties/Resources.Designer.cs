namespace SelviTix.VRAClient.Properties {
    /// <summary>
    ///   The client's strings in Properties\Resources.resx, as the Studio's Properties.Resources.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SelviTix.VRAClient.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to the manufacturer's web address.
        /// </summary>
        internal static string ManufacturerURL {
            get {
                return ResourceManager.GetString("ManufacturerURL");
            }
        }
    }
}
