using Nop.Core.Configuration;

namespace Nop.Plugin.Galnovex.WiserNotify
{
   /// <summary>
   /// Represents settings of the WiserNotify Plugin
   /// </summary>
   public class WiserNotifySettings : ISettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether plugin is enabled
        /// </summary>
        public bool Enable { get; set; }
        /// <summary>
        /// Gets or sets API key of WiserNotify
        /// </summary>
        public string APIKey { get; set; }
        /// <summary>
        /// Gets or sets Access Code of WiserNotify
        /// </summary>
        public string PixelCode { get; set; }
        /// <summary>
        /// Gets or sets ThemeId of WiserNotify
        /// </summary>
        public string TId { get; set; }
        /// <summary>
        /// Gets or sets Logs
        /// </summary>
        public bool EnableLogs { get; set; }
        /// <summary>
        /// Gets or sets WiserNotifyAPI
        /// </summary>
        public string Url { get; set; }
    }
}
