// The host's plugin manager: the plugin read from plugin.json, whether it is installed, and its widgets.
using System.Reflection;
using Nop.Core.Domain.Cms;
using Nop.Services.Cms;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;

namespace StoreHost;

public record PluginDescriptor(string Group, string FriendlyName, string SystemName, string FileName);

public class PluginHost
{
    private readonly Type _pluginType;

    public PluginHost(PluginDescriptor descriptor, Assembly assembly)
    {
        Descriptor = descriptor;
        _pluginType = assembly.GetTypes().Single(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
    }

    public PluginDescriptor Descriptor { get; }

    public bool Installed { get; set; }

    public IPlugin Create(IServiceProvider services) => (IPlugin)ActivatorUtilities.CreateInstance(services, _pluginType);

    public async Task<SiteMapNode> BuildAdminMenuAsync(IServiceProvider services)
    {
        var rootNode = new SiteMapNode { Title = "Admin", Visible = true };
        if (Installed && Create(services) is IAdminMenuPlugin menuPlugin)
            await menuPlugin.ManageSiteMapAsync(rootNode);
        return rootNode;
    }

    /// <summary>
    /// The view components to render in a widget zone: those of the plugin when it is installed and active.
    /// </summary>
    public async Task<IList<string>> GetWidgetComponentNamesAsync(IServiceProvider services, string widgetZone)
    {
        if (!Installed || !services.GetRequiredService<WidgetSettings>().ActiveWidgetSystemNames.Contains(Descriptor.SystemName)
            || Create(services) is not IWidgetPlugin widgetPlugin || !(await widgetPlugin.GetWidgetZonesAsync()).Contains(widgetZone))
            return [];
        return [widgetPlugin.GetWidgetViewComponentName(widgetZone)];
    }
}
