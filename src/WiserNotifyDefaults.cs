namespace Nop.Plugin.Galnovex.WiserNotify
{
    /// <summary>
    /// Represents WiserNotify plugin constants
    /// </summary>
    public static class WiserNotifyDefaults
    {
        #region Ids

        /// <summary>
        /// Gets a plugin system name
        /// </summary>
        public static string SystemName => "Plugin.Galnovex.WiserNotify";

        /// <summary>
        /// Attribute key for a customer's first name.
        /// </summary>
        public static string FirstNameAttribute => "FirstName";

        /// <summary>
        /// Attribute key for a customer's last name.
        /// </summary>
        public static string LastNameAttribute => "LastName";
        #endregion
    }
}
