/*
 * Renders the WiserNotify snippet into the page head for the current store. Nothing is rendered if
 * the plugin is disabled or if PixelCode is blank. Otherwise the view gets PixelCode and TId
 * through a WiserNotifyModel.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Plugin.Galnovex.WiserNotify.Models;
using Nop.Services.Configuration;
using Nop.Web.Framework.Components;
using System.Threading.Tasks;

namespace Nop.Plugin.Galnovex.WiserNotify.Components
{
    /// <summary>
    /// The widget system invokes the component by this name.
    /// </summary>
    [ViewComponent(Name = "HeadHtmlTag")]
    public class HeadHtmlTagComponent : NopViewComponent
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;


        public HeadHtmlTagComponent(ISettingService settingService,
            IStoreContext storeContext)
        {
            _storeContext = storeContext;
            _settingService = settingService;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // Settings are loaded for the current store, so a store-level override of Enable or
            // PixelCode takes effect here.
            var store = await _storeContext.GetCurrentStoreAsync();
            var wiserNotifySettings = await _settingService.LoadSettingAsync<WiserNotifySettings>(store.Id);

            // Returning empty content, not an error, lets the page render normally when the plugin
            // is off.
            if (!wiserNotifySettings.Enable)
            {
                return Content(string.Empty);
            }

            // A null, empty or whitespace-only PixelCode also renders nothing, even when Enable is
            // true.
            if (string.IsNullOrWhiteSpace(wiserNotifySettings.PixelCode))
            {
                return Content(string.Empty);
            }

            var model = new WiserNotifyModel()
            {
                PixelCode = wiserNotifySettings.PixelCode,
                TId = wiserNotifySettings.TId
            };

            return View("~/Plugins/Galnovex.WiserNotify/Views/Shared/Components/HeadHtmlTag/Default.cshtml", model);
        }
    }
}
