/*
 * Handles install, uninstall, admin menu and storefront widget registration for the plugin.
 * Installing marks the plugin as an active widget, saves settings holding only the API base URL,
 * and imports English locale strings from the plugin's XML file. Uninstalling deletes those
 * settings and removes every string named in that same file. The menu entry is visible only to
 * customers allowed to manage plugins, and it merges into an existing top-level node with the same
 * title. The only widget zone is the page head, rendered by the HeadHtmlTag view component.
 */
#region

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Menu;
using Microsoft.AspNetCore.Routing;


#endregion

namespace Nop.Plugin.Galnovex.WiserNotify
{
    /// <summary>
    /// Represents the WiserNotify plugin
    /// </summary>
    public class WiserNotifyPlugin : BasePlugin, IAdminMenuPlugin, IWidgetPlugin
    {
        #region Fields

        private readonly ILocalizationService _localizationService;
        private readonly IRepository<Language> _languageRepository;
        private readonly INopFileProvider _fileProvider;
        private readonly IPermissionService _permissionService;
        private readonly ISettingService _settingService;
        /// <summary>
        /// Its ActiveWidgetSystemNames list is edited and saved during install.
        /// </summary>
        private readonly WidgetSettings _widgetSettings;

        #endregion

        #region Ctor

        public WiserNotifyPlugin(ILocalizationService localizationService,
            IRepository<Language> languagerepository,
            INopFileProvider fileProvider,
            IPermissionService permissionService,
            ISettingService settingService, WidgetSettings widgetSettings)
        {
            _localizationService = localizationService;
            _languageRepository = languagerepository;
            _fileProvider = fileProvider;
            _permissionService = permissionService;
            _settingService = settingService;
            _widgetSettings = widgetSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Picks a published en-us language, matched case-insensitively; otherwise it picks the
        /// first language in the table, published or not. With no languages at all, nothing is
        /// imported.
        /// </summary>
        protected virtual async Task InstallLocaleResources()
        {
            var enLanguage = _languageRepository.Table.FirstOrDefault(l => l.LanguageCulture.ToLower() == "en-us" && l.Published);
            if (enLanguage == null) enLanguage = _languageRepository.Table.FirstOrDefault();

            if (enLanguage != null)
            {
                // The search pattern has no wildcards, so at most the one named file is imported.
                // A missing file simply yields no iterations.
                foreach (var filePath in Directory.EnumerateFiles(_fileProvider.MapPath("~/Plugins/Galnovex.WiserNotify/Localization/ResourceString"), "ResourceString_EN.xml", SearchOption.TopDirectoryOnly))
                {
                    using var streamReader = new StreamReader(filePath);
                    await _localizationService.ImportResourcesFromXmlAsync(enLanguage, streamReader, true);
                }
            }
        }
        /// <summary>
        /// Delete plugin resources
        /// </summary>
        protected virtual async Task DeleteLocalResources()
        {
            // Reads the same XML file the install imports and collects the Name attribute of each
            // LocaleResource element. Every such element must carry Name, or reading its Value
            // throws. XDocument.Load throws if the file is missing.
            var result = from name in System.Xml.Linq.XDocument.Load(Path.Combine(_fileProvider.MapPath("~/Plugins/Galnovex.WiserNotify/Localization/ResourceString"), "ResourceString_EN.xml")).Document.Descendants("LocaleResource")
                         select name.Attribute("Name").Value;

            foreach (var name in result)
                await _localizationService.DeleteLocaleResourceAsync(name);
        }

        /// <summary>
        /// Install the plugin
        /// </summary>
        public override async Task InstallAsync()
        {
            // The Contains check keeps the system name from being added twice on reinstall;
            // settings are saved only when the list changed.
            if (!_widgetSettings.ActiveWidgetSystemNames.Contains(WiserNotifyDefaults.SystemName))
            {
                _widgetSettings.ActiveWidgetSystemNames.Add(WiserNotifyDefaults.SystemName);
                await _settingService.SaveSettingAsync(_widgetSettings);
            }

            // Only Url is set, so Enable and EnableLogs start false and APIKey, PixelCode and TId
            // start null.
            var settings = new WiserNotifySettings
            {
                Url = "https://is.wisernotify.com/api/nopcommerce/"
            };
            await _settingService.SaveSettingAsync(settings);
            // Locale strings are imported before base install completes, so a failure here stops
            // the install after the settings are already saved.
            await InstallLocaleResources();
            await base.InstallAsync();
        }


        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        public override async Task UninstallAsync()
        {
            // Settings go first, then the strings listed in the XML file, then the base uninstall.
            await _settingService.DeleteSettingAsync<WiserNotifySettings>();
            await DeleteLocalResources();
            await base.UninstallAsync();
        }

        /// <summary>
        /// Add Site Map
        /// </summary>
        /// <param name="rootNode">Root node</param>
        public async Task ManageSiteMapAsync(SiteMapNode rootNode)
        {
            // Builds a root node holding one child that points at the Configure action. Both nodes
            // use the same SystemName, and visibility comes from a separate permission check for
            // each node.
            var siteMapRoot = new SiteMapNode()

            {
                Title = await _localizationService.GetResourceAsync("Nop.Plugin.Galnovex.Sitemap.Root.WiserNotify"),
                SystemName = "Galnovex.WiserNotify.Configuration",
                RouteValues = new RouteValueDictionary()
                {
                    {"area", "Admin"}
                },
                ChildNodes =
                        {
                            new SiteMapNode()
                            {
                                Title = await _localizationService.GetResourceAsync("Nop.Plugin.Sitemap.WiserNotify.Configuration"),
                                ControllerName = "WiserNotify",
                                ActionName = "Configure",
                                Visible = await Authenticate(),
                                SystemName = "Galnovex.WiserNotify.Configuration",
                                IconClass = "nav-icon far fa-circle",
                            }
                        },
                IconClass = "nav-icon fas fa-cogs",

                Visible = await Authenticate()

            };
            // Matches on the localized title. For example, if another plugin already added a
            // top-level node whose title resolves to the same text, only the Configuration child
            // is appended to it and no second root is created.
            var existingRootNode = rootNode.ChildNodes.FirstOrDefault(x => x.Title == siteMapRoot.Title);
            if (existingRootNode != null)
            {
                existingRootNode.ChildNodes.Add(siteMapRoot.ChildNodes.FirstOrDefault());
            }
            else
            {
                rootNode.ChildNodes.Add(siteMapRoot);
            }          
        }

       
        /// <summary>
        /// Checks the ManagePlugins permission for the current customer and decides whether the
        /// menu nodes are visible.
        /// </summary>
        public async Task<bool> Authenticate()
        {
            return await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePlugins);
        }
        #endregion

        #region Widget Zones
        /// <summary>
        /// The head HTML tag is the only zone this widget renders in.
        /// </summary>
        public Task<IList<string>> GetWidgetZonesAsync()
        {
            return Task.FromResult<IList<string>>(new List<string> {
                PublicWidgetZones.HeadHtmlTag
            });
        }
        /// <summary>
        /// Any zone other than the head tag maps to an empty name, so it has no view component.
        /// </summary>
        public string GetWidgetViewComponentName(string widgetZone)
        {
            if (widgetZone == PublicWidgetZones.HeadHtmlTag)
            {
                return "HeadHtmlTag";
            }
            return string.Empty;
        }
        /// <summary>
        /// Keeps the plugin listed among widgets in the admin.
        /// </summary>
        public bool HideInWidgetList => false;
        #endregion
    }
}
