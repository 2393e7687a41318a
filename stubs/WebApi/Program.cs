// Stand-in for the cloud web API: the GraphQL endpoint (AzureUriBuilder.GetWebApiUrl) that answers the
// registerGateway mutation posted by the web console's Configuration page. Without a bearer token it
// answers with the GraphQL error "Unauthorized"; with one it registers the gateway id it was sent and
// answers with the IoT hub connection (host name, device id, a generated token) and the tenant id.
// Usage: WebApi [url, default http://127.0.0.1:7020] [IoT hub host name, default iothub.localhost]
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var url = args.Length > 0 ? args[0] : "http://127.0.0.1:7020";
var hubHostName = args.Length > 1 ? args[1] : "iothub.localhost";
var tenantId = Guid.NewGuid().ToString();
var connections = new ConcurrentDictionary<string, object>();
// The id is a GraphQL string literal, whose escapes are those of a JSON string.
var registerGateway = new Regex("registerGateway\\s*\\(\\s*input\\s*:\\s*\\{\\s*registrationIdentifier\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");

var builder = WebApplication.CreateBuilder();
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
app.MapPost("/graphql", async (HttpRequest request) =>
{
    string token = request.Headers.Authorization;
    if (string.IsNullOrWhiteSpace(token) || token.Trim() == "Bearer")
    {
        return Results.Json(Errors("Unauthorized", "UNAUTHENTICATED"));
    }

    string query;
    try
    {
        using var body = await JsonDocument.ParseAsync(request.Body);
        query = body.RootElement.GetProperty("query").GetString();
    }
    catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is System.Collections.Generic.KeyNotFoundException)
    {
        return Results.Json(Errors("The body is not a GraphQL request: " + e.Message, "BAD_REQUEST"), statusCode: 400);
    }

    var match = registerGateway.Match(query ?? "");
    if (!match.Success)
    {
        return Results.Json(Errors("Only registerGateway(input: { registrationIdentifier }) is served here", "GRAPHQL_VALIDATION_FAILED"), statusCode: 400);
    }

    var gatewayId = JsonSerializer.Deserialize<string>("\"" + match.Groups[1].Value + "\"");
    // A gateway registered again keeps its connection, as in a device registry.
    var connection = connections.GetOrAdd(gatewayId, id => new
    {
        id,
        hostName = hubHostName,
        token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
    });
    Console.WriteLine($"Registered gateway {gatewayId}");
    return Results.Json(new { data = new { registerGateway = new { connection, tenantId } } });
});
app.Run(url);

static object Errors(string message, string code) => new { data = (object)null, errors = new[] { new { message, extensions = new { code } } } };
