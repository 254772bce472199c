namespace syberia.Helpers
{
    public static class AppSession
    {
        /// <summary>
        /// The signed-in user's name, set by the app; null while nobody is signed in.
        /// </summary>
        public static string CurrentUser { get; set; }
    }
}
