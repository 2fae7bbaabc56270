// Stand-in for the host platform's Nop.Web.Framework and Nop.Web libraries, and for what the platform does
// for a plugin at start: its services, settings classes, event consumers, startups and registrars.
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Framework.Menu;

namespace Nop.Core.Infrastructure
{
    /// <summary>
    /// Resolves services for code that is not built by the container, from the current request when
    /// there is one.
    /// </summary>
    public static class EngineContext
    {
        public static IServiceProvider Current { get; set; }

        public static T Resolve<T>()
        {
            var requestServices = Current.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices;
            return (requestServices ?? Current).GetRequiredService<T>();
        }
    }

    /// <summary>
    /// "~/" is the host's output folder, where the plugin's files are copied.
    /// </summary>
    public class NopFileProvider : INopFileProvider
    {
        public string MapPath(string path) => Path.Combine(AppContext.BaseDirectory, path.TrimStart('~', '/'));
    }

    public static class NopEngineExtensions
    {
        private static IEnumerable<INopStartup> GetStartups(ITypeFinder typeFinder) => typeFinder.FindClassesOfType<INopStartup>()
            .Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order);

        /// <summary>
        /// Registers the platform services, then each settings class (loaded for the current store), each
        /// event consumer, startup and dependency registrar found in the plugin assemblies.
        /// </summary>
        public static IServiceCollection AddNopPlatform(this IServiceCollection services, IConfiguration configuration,
            params Assembly[] pluginAssemblies)
        {
            services.AddHttpContextAccessor();
            services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
            services.AddSingleton(typeof(IRepository<>), typeof(MemoryRepository<>));
            services.AddSingleton<INopFileProvider, NopFileProvider>();
            services.AddSingleton<INotificationService, NotificationService>();
            services.AddSingleton<IPermissionService, PermissionService>();
            services.AddScoped<ISettingService, SettingService>();
            services.AddScoped<ILocalizationService, LocalizationService>();
            services.AddScoped<ILogger, DefaultLogger>();
            services.AddScoped<IStoreContext, WebStoreContext>();
            services.AddScoped<IWorkContext, WebWorkContext>();
            services.AddScoped<IWebHelper, WebHelper>();
            services.AddScoped<IStoreService, StoreService>();
            services.AddScoped<IProductService, ProductService>();
            services.AddScoped<IOrderService, OrderService>();
            services.AddScoped<ICustomerService, CustomerService>();
            services.AddScoped<IAddressService, AddressService>();
            services.AddScoped<IGenericAttributeService, GenericAttributeService>();
            services.AddScoped<ICountryService, CountryService>();
            services.AddScoped<IStateProvinceService, StateProvinceService>();
            services.AddScoped<IPictureService, PictureService>();
            services.AddScoped<IUrlRecordService, UrlRecordService>();
            services.AddScoped<IEventPublisher, EventPublisher>();

            var typeFinder = new AppDomainTypeFinder(pluginAssemblies.Prepend(typeof(ISettings).Assembly).ToArray());
            services.AddSingleton<ITypeFinder>(typeFinder);

            foreach (var settingsType in typeFinder.FindClassesOfType<ISettings>())
                services.AddScoped(settingsType, provider =>
                {
                    var store = provider.GetRequiredService<IStoreContext>().GetCurrentStoreAsync().Result;
                    return provider.GetRequiredService<ISettingService>().LoadSettingAsync(settingsType, store?.Id ?? 0).Result;
                });

            foreach (var consumerType in typeFinder.FindClassesOfType<object>())
                foreach (var consumerInterface in consumerType.GetInterfaces()
                             .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
                    services.AddScoped(consumerInterface, consumerType);

            foreach (var startup in GetStartups(typeFinder))
                startup.ConfigureServices(services, configuration);

            foreach (var registrar in typeFinder.FindClassesOfType<IDependencyRegistrar>()
                         .Select(t => (IDependencyRegistrar)Activator.CreateInstance(t)).OrderBy(r => r.Order))
                registrar.Register(services, typeFinder, new AppSettings());

            return services;
        }

        /// <summary>
        /// Runs the Configure step of each startup found in the plugin assemblies.
        /// </summary>
        public static IApplicationBuilder UseNopPlatform(this IApplicationBuilder application)
        {
            EngineContext.Current = application.ApplicationServices;
            foreach (var startup in GetStartups(application.ApplicationServices.GetRequiredService<ITypeFinder>()))
                startup.Configure(application);
            return application;
        }
    }
}

namespace Nop.Core
{
    /// <summary>
    /// The plugin asks for the work context but uses none of it.
    /// </summary>
    public class WebWorkContext : IWorkContext
    {
    }
}

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// The host has no sign-in, so this marks an admin action and checks nothing itself.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAdminAttribute : Attribute
    {
        public AuthorizeAdminAttribute(bool ignore = false)
        {
            IgnoreFilter = ignore;
        }

        public bool IgnoreFilter { get; }
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>
    /// A field label taken from the locale resource of the given key.
    /// </summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public override string DisplayName =>
            EngineContext.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).Result;
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class PublicWidgetZones
    {
        public static string HeadHtmlTag => "head_html_tag";
    }
}

namespace Nop.Web.Framework.Menu
{
    public class SiteMapNode
    {
        public string SystemName { get; set; }
        public string Title { get; set; }
        public string ControllerName { get; set; }
        public string ActionName { get; set; }
        public RouteValueDictionary RouteValues { get; set; } = new();
        public IList<SiteMapNode> ChildNodes { get; set; } = new List<SiteMapNode>();
        public string IconClass { get; set; }
        public bool Visible { get; set; }
    }

    public interface IAdminMenuPlugin : Services.Plugins.IPlugin
    {
        System.Threading.Tasks.Task ManageSiteMapAsync(SiteMapNode rootNode);
    }
}

namespace Nop.Web.Areas.Admin.Controllers
{
    /// <summary>
    /// The platform's admin base controller also applies admin authorization and antiforgery
    /// validation; this one only sets the area.
    /// </summary>
    [Area(Framework.AreaNames.Admin)]
    public abstract class BaseAdminController : Controller
    {
    }
}
