namespace SelviTix.VRAClient
{
    /// <summary>
    /// The client's own texts, which its views name.
    /// </summary>
    public static class Strings
    {
        public static string Login => "Login";
    }
}
