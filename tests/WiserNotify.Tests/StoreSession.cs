/*
 * Test harness that runs a real API server on a loopback port and an in-memory copy of the Program
 * app built from the given Permissions setting. Helpers post forms to the app as an admin would,
 * and read back what the server stored through its log endpoint. Every log entry at Information
 * level or higher from the app is captured in Log. Call StartAsync to create a session, then
 * InstallAsync before using the plugin pages.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Logging;
using WiserNotifyApi;

namespace WiserNotify.Tests;

/// <summary>
/// The stand-in service on a loopback port and the example host with the plugin, as a user drives them.
/// </summary>
public sealed class StoreSession : IAsyncDisposable, ILoggerProvider, ILogger
{
    /// <summary>
    /// Passed to the server as its API key, and sent back as the "ak" header by ReceivedAsync.
    /// </summary>
    public const string Key = "key1";
    private readonly WebApplication _api;
    private readonly WebApplicationFactory<Program> _host;
    /// <summary>
    /// A concurrent queue, because the app can write log entries on other threads while a test
    /// reads Log.
    /// </summary>
    private readonly ConcurrentQueue<string> _log = new();

    private StoreSession(WebApplication api, string permissions)
    {
        _api = api;
        // Read after the server has started, so the address holds the port the OS chose for port
        // 0.
        ApiUrl = api.Urls.First() + "/api/nopcommerce/";
        _host = new WebApplicationFactory<Program>().WithWebHostBuilder(builder => builder
            .UseSetting("Permissions", permissions)
            .ConfigureLogging(logging => logging.AddProvider(this)));
        Client = _host.CreateClient();
    }

    public string ApiUrl { get; }
    public HttpClient Client { get; }
    public IServiceProvider Services => _host.Services;
    public IEnumerable<string> Log => _log;

    public static async Task<StoreSession> StartAsync(string permissions = "ManagePlugins")
    {
        var api = ApiServer.Build(["--urls", "http://127.0.0.1:0", "--ApiKeys", Key, "--Logging:LogLevel:Default", "Warning"]);
        await api.StartAsync();
        return new StoreSession(api, permissions);
    }

    /// <summary>
    /// Installs the plugin and points its Url at the stand-in service.
    /// </summary>
    public async Task InstallAsync()
    {
        await PostAsync("/Admin/Plugin/Install");
        await PostAsync("/Admin/Setting", ("name", "wisernotifysettings.url"), ("value", ApiUrl));
    }

    public async Task<string> PostAsync(string url, params (string name, string value)[] form)
    {
        var response = await Client.PostAsync(url, new FormUrlEncodedContent(form.Select(f => KeyValuePair.Create(f.name, f.value))));
        // The factory's client follows redirects by default, so this checks the status of the
        // final page.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Fills in the Configure form and saves it; returns the page shown after the redirect.
    /// </summary>
    public async Task<string> ConfigureAsync(string apiKey, bool enable, params (string name, string value)[] fields)
    {
        var page = await Client.GetStringAsync("/Admin/WiserNotify/Configure");
        // Takes the antiforgery token from the hidden field on the GET page and posts it back, so
        // the form passes validation.
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        return await PostAsync("/Admin/WiserNotify/Configure",
            fields.Concat([("__RequestVerificationToken", token), ("APIKey", apiKey), ("Enable", enable.ToString())]).ToArray());
    }

    /// <summary>
    /// Each id goes in its own repeated productIds field, so the app binds them as a list, with the
    /// same fixed address fields every time.
    /// </summary>
    public Task<string> PlaceOrderAsync(params int[] productIds) => PostAsync("/Order",
        productIds.Select(id => ("productIds", id.ToString()))
            .Concat([("firstName", "Ann"), ("lastName", "Lee"), ("city", "Albany"), ("countryId", "1"), ("stateProvinceId", "1")]).ToArray());

    /// <summary>
    /// The records the stand-in service received for the account.
    /// </summary>
    public async Task<JsonArray> ReceivedAsync()
    {
        using var client = new HttpClient();
        client.DefaultRequestHeaders.Add("ak", Key);
        // AsArray throws if the server's reply is not a JSON array.
        return JsonNode.Parse(await client.GetStringAsync(ApiUrl + "log"))!.AsArray();
    }

    public async ValueTask DisposeAsync()
    {
        // The app host is disposed before the server it may still be sending requests to.
        await _host.DisposeAsync();
        await _api.DisposeAsync();
    }

    ILogger ILoggerProvider.CreateLogger(string categoryName) => this;
    /// <summary>
    /// Nothing to release here; the session's lifetime ends in DisposeAsync.
    /// </summary>
    void IDisposable.Dispose() { }
    IDisposable? ILogger.BeginScope<TState>(TState state) => null;
    /// <summary>
    /// Leaves out Trace and Debug entries.
    /// </summary>
    bool ILogger.IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;
    /// <summary>
    /// Each entry is stored as "Level: message", for example "Warning: ...".
    /// </summary>
    void ILogger.Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
        _log.Enqueue($"{logLevel}: {formatter(state, exception)}");
}
