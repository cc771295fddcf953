namespace Camel.Resource
{
    /// <summary>
    /// Looks up the interface texts in the program's resources (Properties/Resources.resx and any
    /// localized copies beside it).
    /// </summary>
    public static class Manager
    {
        /// <summary>
        /// Uses Resources.Culture when it is set, otherwise the current UI culture. A key missing
        /// from every resource gives null.
        /// </summary>
        public static string LocalizeString(string key)
        {
            return Properties.Resources.ResourceManager.GetString(key, Properties.Resources.Culture);
        }
    }
}
