// The example host: loads the plugin as the store platform would, on the platform stand-in (stubs/Nop).
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.FileProviders;
using Nop.Core.Infrastructure;
using StoreHost;

var builder = WebApplication.CreateBuilder(args);

var descriptor = JsonSerializer.Deserialize<PluginDescriptor>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Plugins", "Galnovex.WiserNotify", "plugin.json")));
var pluginAssembly = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.FileName));
builder.Services.AddSingleton(new PluginHost(descriptor, pluginAssembly));

builder.Services.AddControllersWithViews()
    .ConfigureApplicationPartManager(manager =>
    {
        if (manager.ApplicationParts.All(part => part.Name != pluginAssembly.GetName().Name))
            manager.ApplicationParts.Add(new AssemblyPart(pluginAssembly));
    })
    // the plugin's views are compiled at run time from Plugins/ in the output folder
    .AddRazorRuntimeCompilation(options => options.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)));
builder.Services.AddNopPlatform(builder.Configuration, pluginAssembly);

var app = builder.Build();
await SeedData.SeedAsync(app.Services, app.Configuration["StoreUrl"] ?? "http://127.0.0.1:5000/");
app.UseNopPlatform();
app.MapControllers();
app.MapControllerRoute("areas", "{area:exists}/{controller}/{action=Index}/{id?}");
app.Run();

public partial class Program;
