using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Plugin.Galnovex.WiserNotify.Services.Event;
using Nop.Plugin.Galnovex.WiserNotify.Services.WebRequests;

namespace Nop.Obdabex.Payments.Repay.Infrastructure
{
    /// <summary>
    /// Represents a plugin dependency registrar
    /// </summary>
    public class DependencyRegistrar : IDependencyRegistrar
    {
        /// <summary>
        /// Register services and interfaces
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="typeFinder">Type finder</param>
        /// <param name="appSettings">App settings</param>
        public void Register(IServiceCollection services, ITypeFinder typeFinder, AppSettings appSettings)
        {
            // Scoped lifetime gives one WebRequestService per HTTP request, so it can take other
            // scoped services such as repositories and settings. Register it before the services
            // that consume it; resolution is lazy, so the order here only matters for readability.
            services.AddScoped<IWebRequestService, WebRequestService>();
            // EventService is also scoped, so a singleton must never hold it, or it would keep one
            // request's scoped dependencies alive.
            services.AddScoped<IEventService, EventService>();
        }

        /// <summary>
        /// Gets order of this dependency registrar implementation
        /// </summary>
        public int Order => 1;
    }
}
