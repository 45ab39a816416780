namespace Common.Config.Suite
{
    /// <summary>
    /// Defines the behaviour when the user presses the print button in the HINT Target application.
    /// </summary>
    public enum NoahPrintMethod
    {
        /// <summary>
        /// Default.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Print report and shut down immediately.
        /// </summary>
        PrintAndClose = 1,

        /// <summary>
        /// Print report and keep record open.
        /// </summary>
        PrintAndKeepOpen = 2,

        /// <summary>
        /// Open template selector.
        /// </summary>
        OpenTemplateSelector = 3,

        /// <summary>
        /// Open print preview.
        /// </summary>
        OpenPrintPreview = 4
    }
}
