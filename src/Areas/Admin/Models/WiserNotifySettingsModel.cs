/*
 * Carries the admin configuration form both ways. Each setting has a matching _OverrideForStore
 * flag, which the controller fills from SettingExistsAsync and passes to
 * SaveSettingOverridablePerStoreAsync. The two notification strings are filled only by the GET
 * action, from the verification result in TempData.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Galnovex.WiserNotify.Areas.Admin.Models
{
    /// <summary>
    /// Represents the WiserNotify settings model
    /// </summary>
    public record WiserNotifySettingsModel : BaseNopModel
    {
        /// <summary>
        /// The store scope the form was built for; 0 means settings shared by all stores.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        [NopResourceDisplayName("Nop.Plugin.Galnovex.WiserNotify.Configure.Admin.Filed.Enable")]
        public bool Enable { get; set; }
        public bool Enable_OverrideForStore { get; set; }

        [NopResourceDisplayName("Nop.Plugin.Galnovex.WiserNotify.Configure.Admin.Filed.APIKey")]
        public string APIKey { get; set; }
        public bool APIKey_OverrideForStore { get; set; }

        [NopResourceDisplayName("Nop.Plugin.Galnovex.WiserNotify.Configure.Admin.Filed.PassWord")]
        public string PassWord { get; set; }
        public bool PassWord_OverrideForStore { get; set; }

        [NopResourceDisplayName("Nop.Plugin.Galnovex.WiserNotify.Configure.Admin.Filed.EnableLogs")]
        public bool EnableLogs{ get; set; }
        public bool EnableLogs_OverrideForStore { get; set; }

        /// <summary>
        /// Localized text set when TempData holds "success"; FailNotification is set the same way
        /// for "fail".
        /// </summary>
        public string SucessNotification { get; set; }

        public string FailNotification { get; set; }
    }
}
