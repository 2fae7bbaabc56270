using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Plugin.Galnovex.WiserNotify.Services.Event;
using Nop.Plugin.Galnovex.WiserNotify.Services.WebRequests;

namespace Nop.Plugin.Galnovex.WiserNotify.Infrastructure
{
    /// <summary>
    /// Represents object for the configuring services on application startup
    /// </summary>
    public class NopStartup : INopStartup
    {
        /// <summary>
        /// Add and configure any of the middleware
        /// </summary>
        /// <param name="application">Builder for configuring an application's request pipeline</param>
        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Add services to the application and configure service provider
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="configuration">Configuration root of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            // Scoped so each request gets its own instance, which matches the scoped nopCommerce
            // services these depend on. EventService depends on IWebRequestService, so both
            // registrations must stay.
            services.AddScoped<IWebRequestService, WebRequestService>();
            // The event consumers and the admin controller resolve this interface; removing the
            // registration makes their construction fail.
            services.AddScoped<IEventService, EventService>();
        }

        /// <summary>
        /// Gets order of this startup configuration implementation
        /// </summary>
        public int Order => 100;
    }
}
