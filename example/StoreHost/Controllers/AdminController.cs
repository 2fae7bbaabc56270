// The example host's admin: the plugin's Install/Uninstall, pending reviews, settings and the store scope.
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Data;

namespace StoreHost.Controllers;

/// <summary>
/// Every action here sits under /Admin, and Index answers /Admin itself.
/// </summary>
[Route("Admin")]
public class AdminController : Controller
{
    /// <summary>
    /// One PluginHost serves the whole app, so its Installed flag is shared by every request and
    /// every user.
    /// </summary>
    private readonly PluginHost _pluginHost;
    private readonly IServiceProvider _services;

    public AdminController(PluginHost pluginHost, IServiceProvider services)
    {
        _pluginHost = pluginHost;
        _services = services;
    }

    [HttpGet("")]
    public IActionResult Index() => View();

    [HttpPost("Plugin/Install")]
    public async Task<IActionResult> Install()
    {
        // A new plugin instance is built for each call. Installed turns true only after
        // InstallAsync returns, so an install that throws leaves it false.
        await _pluginHost.Create(_services).InstallAsync();
        _pluginHost.Installed = true;
        return RedirectToAction(nameof(Index));
    }

    [HttpPost("Plugin/Uninstall")]
    public async Task<IActionResult> Uninstall()
    {
        // Installed turns false only after UninstallAsync returns.
        await _pluginHost.Create(_services).UninstallAsync();
        _pluginHost.Installed = false;
        return RedirectToAction(nameof(Index));
    }

    [HttpPost("Review/Approve/{id:int}")]
    public async Task<IActionResult> Approve(int id)
    {
        // First throws when no review has this id, so an unknown id fails the request.
        var review = _services.GetRequiredService<IRepository<ProductReview>>().Table.First(r => r.Id == id);
        // The row object taken from the table is changed directly, and no save call follows.
        review.IsApproved = true;
        // The event is published after the flag is set, so consumers see the review as approved.
        await _services.GetRequiredService<IEventPublisher>().PublishAsync(new ProductReviewApprovedEvent(review));
        return RedirectToAction(nameof(Index));
    }

    [HttpPost("Setting")]
    public async Task<IActionResult> Setting(string name, string value)
    {
        // A missing value is stored as an empty string, for store 0 by the parameter's default.
        await _services.GetRequiredService<ISettingService>().SetSettingAsync(name, value ?? string.Empty);
        return RedirectToAction(nameof(Index));
    }

    [HttpGet("StoreScope/{id:int}")]
    public async Task<IActionResult> StoreScope(int id)
    {
        await _services.GetRequiredService<IStoreContext>().SetActiveStoreScopeConfigurationAsync(id);
        // Goes back to the page that linked here, or to /Admin when the request has no Referer
        // header.
        return Redirect(Request.Headers.Referer.FirstOrDefault() ?? "/Admin");
    }
}
