// Stand-in for the remote notification service: answers the calls the plugin makes, for the accounts
// whose API keys it is started with (--ApiKeys key1,key2), and keeps what each account receives.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WiserNotifyApi;

public record VerifyRequest(string? ak, string? ht);

public static class ApiServer
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var keys = (app.Configuration["ApiKeys"] ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var records = new ConcurrentDictionary<string, List<JsonNode>>();

        bool IsKnown(string? key) => !string.IsNullOrEmpty(key) && keys.Contains(key);
        // The same key always gives the same account id.
        string GetTId(string key) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)))[..16].ToLowerInvariant();
        IResult Unauthorized(string message) => Results.Json(new { msg = message }, statusCode: StatusCodes.Status401Unauthorized);

        var api = app.MapGroup("/api/nopcommerce");

        api.MapPost("verifyAPI", (VerifyRequest request) =>
        {
            if (!IsKnown(request.ak))
                return Unauthorized("Invalid API key");
            var ti = GetTId(request.ak!);
            return Results.Ok(new { pt = $"<script id=\"wisernotify-pixel\" data-ti=\"{ti}\" data-ht=\"{request.ht}\"></script>", ti });
        });

        api.MapPost("log", async (HttpRequest request) =>
        {
            string ak = request.Headers["ak"].ToString(), ti = request.Headers["ti"].ToString();
            if (!IsKnown(ak) || ti != GetTId(ak))
                return Unauthorized("Invalid ak or ti header");

            JsonNode? body;
            try
            {
                body = await JsonNode.ParseAsync(request.Body);
            }
            catch (JsonException ex)
            {
                return Results.Json(new { msg = ex.Message }, statusCode: StatusCodes.Status400BadRequest);
            }
            var received = body switch
            {
                JsonArray array => array.Select(r => r!.DeepClone()).ToList(),
                JsonObject record => new List<JsonNode> { record },
                _ => null
            };
            if (received == null)
                return Results.Json(new { msg = "A JSON object or array is expected" }, statusCode: StatusCodes.Status400BadRequest);

            var account = records.GetOrAdd(ak, _ => new List<JsonNode>());
            lock (account)
                account.AddRange(received);
            foreach (var record in received)
                Console.WriteLine($"log {ti}: {record.ToJsonString()}");
            return Results.Ok(new { msg = "success" });
        });

        api.MapGet("log", (HttpRequest request) =>
        {
            var ak = request.Headers["ak"].ToString();
            if (!IsKnown(ak))
                return Unauthorized("Invalid ak header");
            var account = records.GetOrAdd(ak, _ => new List<JsonNode>());
            lock (account)
                return Results.Text(new JsonArray(account.Select(r => r.DeepClone()).ToArray()).ToJsonString(), "application/json");
        });

        return app;
    }
}
