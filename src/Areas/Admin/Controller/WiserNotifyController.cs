/*
 * Lets an administrator view and save the plugin's key, enable and logging settings for the chosen
 * store scope, then check the key. The GET action loads the settings into a
 * WiserNotifySettingsModel, along with the per-store override flags. The POST action saves each
 * field with per-store override handling, clears the settings cache once, and calls
 * IEventService.VerifyAPI. It then redirects back to the GET action. The outcome of the check
 * travels through TempData["isVerified"] across that redirect, where the GET action turns it into
 * a localized success or failure message.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Galnovex.WiserNotify.Areas.Admin.Models;
using Nop.Plugin.Galnovex.WiserNotify.Services.Event;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Filters;
using System;
using System.Threading.Tasks;

namespace Nop.Plugin.Galnovex.WiserNotify.Areas.Admin.Controller
{
    /// <summary>
    /// Represents a controller for configuring the plugin
    /// </summary>
    [Area(AreaNames.Admin)]
    [AutoValidateAntiforgeryToken]
    public class WiserNotifyController : BaseAdminController
    {
        #region Fields

        /// <summary>
        /// Dependencies are assigned once in the constructor and only read afterwards.
        /// </summary>
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IPermissionService _permissionService;
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;
        private readonly IEventService _eventServices;

        #endregion

        #region Ctor

        public WiserNotifyController(
            ILocalizationService localizationService,
            INotificationService notificationService,
            IPermissionService permissionService,
            ISettingService settingService,
            IStoreContext storeContext,
            IEventService eventServices)
        {
            _localizationService = localizationService;
            _notificationService = notificationService;
            _permissionService = permissionService;
            _settingService = settingService;
            _storeContext = storeContext;
            _eventServices = eventServices;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the page model from stored settings, so it never shows unsaved input.
        /// </summary>
        [AuthorizeAdmin(false)]
        public virtual async Task<IActionResult> Configure()
        {
            // Without the ManagePlugins permission the action returns plain text and no view.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePlugins))
                return Content("Access denied");

            //prepare model
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            // A storeScope of 0 loads the values shared by all stores; a store id loads that
            // store's values, falling back to shared ones.
            var wiserNotifySettings = await _settingService.LoadSettingAsync<WiserNotifySettings>(storeScope);

            var model = new WiserNotifySettingsModel
            {
                APIKey = wiserNotifySettings.APIKey,
                Enable = wiserNotifySettings.Enable,
                EnableLogs = wiserNotifySettings.EnableLogs,
                ActiveStoreScopeConfiguration = storeScope
            };

            // Override checkboxes matter only for a single store, so with scope 0 they keep their
            // default false.
            if (storeScope > 0)
            {
                model.APIKey_OverrideForStore = await _settingService.SettingExistsAsync(wiserNotifySettings, x => x.APIKey, storeScope);
                model.Enable_OverrideForStore = await _settingService.SettingExistsAsync(wiserNotifySettings, x => x.Enable, storeScope);
                model.EnableLogs_OverrideForStore = await _settingService.SettingExistsAsync(wiserNotifySettings, x => x.EnableLogs, storeScope);
            }

            // The POST action sets this key just before redirecting; TempData keeps it for this
            // one following request.
            if (TempData["isVerified"] != null)
            {
                // Only the values "success" and "fail" produce a message; any other value leaves
                // both notification fields null.
                if (TempData["isVerified"].ToString() == "success")
                {
                    model.SucessNotification = await _localizationService
                        .GetResourceAsync("Plugins.WiserNotify.Admin.Sucess");
                }
                else if (TempData["isVerified"].ToString() == "fail")
                {
                    model.FailNotification = await _localizationService
                        .GetResourceAsync("Plugins.WiserNotify.Admin.Fail");
                }
            }

            return View("~/Plugins/Galnovex.WiserNotify/Areas/Admin/Views/WiserNotify/Configure.cshtml", model);
        }

        /// <summary>
        /// Saves the posted settings, then verifies the key and redirects back to the GET action.
        /// </summary>
        [HttpPost]
        [AuthorizeAdmin(false)]
        public async Task<IActionResult> Configure(WiserNotifySettingsModel model)
        {
            // Checked again here because a POST can arrive without going through the GET page.
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePlugins))
                return Content("Access denied");

            // On invalid input the GET action rebuilds the model from stored settings, so posted
            // values are dropped while ModelState errors stay.
            if (!ModelState.IsValid)
                return await Configure();

            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();

            // The loaded object gets the posted values before saving; the save calls below write
            // or delete entries based on each override flag.
            var wiserNotifySettings = await _settingService.LoadSettingAsync<WiserNotifySettings>(storeScope);
            wiserNotifySettings.APIKey = model.APIKey;
            wiserNotifySettings.Enable = model.Enable;
            wiserNotifySettings.EnableLogs = model.EnableLogs;

            // The last argument, false, skips clearing the cache on each save; the cache is
            // cleared once, after all three saves.
            await _settingService.SaveSettingOverridablePerStoreAsync(wiserNotifySettings, x => x.APIKey, model.APIKey_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(wiserNotifySettings, x => x.Enable, model.Enable_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(wiserNotifySettings, x => x.EnableLogs, model.EnableLogs_OverrideForStore, storeScope, false);

            await _settingService.ClearCacheAsync();

            // Runs after the save and cache clear, so settings loaded from now on reflect the
            // posted values.
            var isVerified = await _eventServices.VerifyAPI();

            if (isVerified)
            {
                TempData["isVerified"] = "success";
            }
            else
            {
                TempData["isVerified"] = "fail";
            }

            // The "saved" notice is shown whatever the verification result; the separate success
            // or failure text comes from TempData on the next request.
            _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.WiserNotify.Saved"));

            // Redirecting after the POST means a browser refresh repeats the GET request, not the
            // save.
            return RedirectToAction("Configure");
        }
        #endregion
    }
}
