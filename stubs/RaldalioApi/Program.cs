// Stand-in for the Raldalio service, which is not in this repository. It answers the paths that
// Raldalio.Client calls, in the client's envelope (ApiResponse<T>) but for the paths it reads bare
// (`bare`, below), on 127.0.0.1. Sign-in is real against the accounts in accounts.json; the probes
// answer from the stand-in's own state; every other path goes to an in-memory store that keeps what
// the client writes and gives it back on reads at the same path, with an empty list or object where
// nothing was written yet.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Raldalio.Application.DTOs.Users;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")))!;
var organisations = data["organisations"]!.AsArray();
var accounts = data["accounts"]!.AsArray();
var tickets = new ConcurrentDictionary<string, JsonNode>();            // login ticket -> account
var sessions = new ConcurrentDictionary<Guid, (JsonNode Account, string TenantId)>();
var store = new ConcurrentDictionary<string, JsonNode?>(StringComparer.OrdinalIgnoreCase);
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
// Routes whose answer the word rule below would guess wrong: "list /api/..." or "object /api/...".
var shapes = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "shapes.txt"))
    .Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split(' ', 2))
    .Select(p => (List: p[0] == "list", Segments: p[1].Split('/', StringSplitOptions.RemoveEmptyEntries))).ToList();

IResult Ok(JsonNode? body) => Results.Json(new JsonObject { ["isSuccess"] = true, ["data"] = body }, json);

// The paths the client reads bare, with ReadFromJsonAsync<T> rather than UnwrapApiResponseAsync
// (RaldalioApiClient .12, .19, .20, .21, .RailApi, .RosterPicksApi), a number in a path as {id}, each
// with what it reads where nothing was written yet: "{}", "[]", or "" for 204 (nothing saved yet).
var bare = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
{
    ["/api/userpreferences"] = "{}", ["/api/userpreferences/to-do-list"] = "{}", ["/api/userpreferences/readings"] = "{}",
    ["/api/userpreferences/pins"] = "[]", ["/api/userpreferences/roster-picks"] = "{}",
    ["/api/notifications/feed"] = "{}", ["/api/notifications/feed/switches"] = "{}",
    ["/api/me/rail"] = "", ["/api/me/dashboard"] = "", ["/api/me/dashboard/viewed"] = "",
    ["/api/impersonation/available-roles"] = "[]", ["/api/impersonation/available-users"] = "[]",
    ["/api/impersonation/role/start"] = "{}", ["/api/impersonation/role/stop"] = "{}", ["/api/impersonation/role/status"] = "{}",
    ["/api/impersonation/start"] = "{}", ["/api/impersonation/stop"] = "{}", ["/api/impersonation/status"] = "{}",
    ["/api/staffreviews/user/{id}"] = "[]", ["/api/clientreviews/client/{id}"] = "[]",
};
string? BareEmpty(string path) => bare.GetValueOrDefault(string.Join('/', path.Split('/')
    .Select(s => int.TryParse(s, out _) || Guid.TryParse(s, out _) ? "{id}" : s)));
IResult Fail(int status, string message) =>
    Results.Json(new JsonObject { ["isSuccess"] = false, ["message"] = message }, json, statusCode: status);

JsonArray TenantsOf(JsonNode account) => new(organisations
    .Where(o => account["organisations"]!.AsArray().Any(id => (string)id! == (string)o!["id"]!))
    .Select(o => (JsonNode)new JsonObject
    {
        ["id"] = (string)o!["id"]!, ["name"] = (string)o["name"]!, ["typeName"] = (string)o["typeName"]!,
        ["role"] = (string)account["roleName"]!, ["signInCode"] = (string)o["signInCode"]!,
    }).ToArray());

(JsonNode Account, string TenantId)? SessionOf(HttpRequest request) =>
    Guid.TryParse(request.Headers["X-Session-Id"], out var id) && sessions.TryGetValue(id, out var s) ? s : null;

app.MapGet("/api/health", () => Results.Ok(new { status = "Healthy" }));
app.MapGet("/api/maintenance/status", () => Results.Json(new { isInMaintenance = false }, json));
app.MapGet("/api/connectivity", (HttpRequest r) => SessionOf(r) is null ? Fail(401, "Signed out") : Ok(new JsonObject { ["connected"] = true }));
app.MapGet("/api/auth/validate", (HttpRequest r) => SessionOf(r) is null ? Fail(401, "Signed out") : Ok(true));

app.MapPost("/api/auth/login", async (HttpRequest r) =>
{
    var body = (await JsonNode.ParseAsync(r.Body))!;
    var name = (string?)body["username"] ?? (string?)body["email"];
    var password = (string?)body["password"];
    var account = accounts.FirstOrDefault(a => name is not null && password is not null
        && (string.Equals((string)a!["username"]!, name, StringComparison.OrdinalIgnoreCase)
            || string.Equals((string)a!["email"]!, name, StringComparison.OrdinalIgnoreCase))
        && CryptographicOperations.FixedTimeEquals(
            System.Text.Encoding.UTF8.GetBytes((string)a!["password"]!), System.Text.Encoding.UTF8.GetBytes(password)));
    if (account is null)
        return Results.Json(new { success = false, errorMessage = "That username and password do not match.", availableTenants = Array.Empty<object>() }, json, statusCode: 401);
    var ticket = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
    tickets[ticket] = account;
    return Results.Json(new JsonObject
    {
        ["success"] = true, ["token"] = ticket, ["userAccountId"] = (string)account["userAccountId"]!,
        ["email"] = (string)account["email"]!, ["availableTenants"] = TenantsOf(account),
    }, json);
});

app.MapPost("/api/auth/select-tenant", async (HttpRequest r) =>
{
    var body = (await JsonNode.ParseAsync(r.Body))!;
    var tenantId = (string?)body["tenantId"] ?? "";
    if (!tickets.TryGetValue(r.Headers["X-Login-Token"].ToString(), out var account)
        || (string)account["userAccountId"]! != r.Headers["X-User-Id"].ToString())
        return Results.Json(new { success = false, errorMessage = "Sign in again." }, json, statusCode: 401);
    var tenant = TenantsOf(account).FirstOrDefault(t => string.Equals((string)t!["id"]!, tenantId, StringComparison.OrdinalIgnoreCase));
    if (tenant is null)
        return Results.Json(new { success = false, errorMessage = "This account is not in that organisation." }, json, statusCode: 403);
    var sessionId = Guid.NewGuid();
    sessions[sessionId] = (account, tenantId);
    return Results.Json(new JsonObject
    {
        ["success"] = true, ["sessionId"] = sessionId, ["tenantId"] = tenantId, ["tenantName"] = (string)tenant["name"]!,
        ["userId"] = (int)account["userId"]!, ["displayName"] = (string)account["name"]!, ["realOrganisation"] = true,
    }, json);
});

app.MapPost("/api/auth/logout", (HttpRequest r) =>
{
    if (Guid.TryParse(r.Headers["X-Session-Id"], out var id)) sessions.TryRemove(id, out _);
    return Ok(null);
});

app.MapGet("/api/users/me/permissions", (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var a = s.Account;
    var permissions = a["permissions"]!.AsArray().Select(p => (string)p!).ToList();
    var dto = UserPermissionsDto.FromPermissions((int)a["userId"]!, (string)a["roleName"]!, (int)a["roleRank"]!,
        permissions, (bool)a["isSuperAdmin"]!);
    dto.SignedInAsName = (string)a["name"]!;
    dto.IsClient = (string?)a["userType"] == "Client";
    dto.AppointmentsOn = dto.MedicationsOn = dto.ReachesHouse = dto.ReadsPolicies = true;
    return Ok(JsonSerializer.SerializeToNode(dto, json));
});

// Every other path: the store.
app.Map("/api/{**rest}", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var path = r.Path.Value!.TrimEnd('/');
    var bareEmpty = BareEmpty(path);
    IResult Answer(JsonNode? body) => bareEmpty is null ? Ok(body) : Results.Json(body, json);
    JsonNode? body = null;
    if (r.ContentLength > 0 || r.Headers.TransferEncoding.Count > 0)
    {
        try { body = await JsonNode.ParseAsync(r.Body); } catch (JsonException) { body = null; }
    }
    switch (r.Method)
    {
        case "GET":
            // A paged read (?page=&pageSize=) answers one page of the list kept at its path.
            if (int.TryParse(r.Query["page"], out var page) && int.TryParse(r.Query["pageSize"], out var size) && page > 0 && size > 0)
            {
                var all = store.TryGetValue(path, out var at) && at is JsonArray rows ? rows.ToList() : [];
                return Answer(new JsonObject
                {
                    ["items"] = new JsonArray(all.Skip((page - 1) * size).Take(size).Select(i => i?.DeepClone()).ToArray()),
                    ["totalCount"] = all.Count, ["page"] = page, ["pageSize"] = size,
                });
            }
            if (store.TryGetValue(path, out var kept)) return Answer(kept?.DeepClone());
            // No screen comes in one envelope here: an empty 404, and the client reads each part on its own route.
            if (path.StartsWith("/api/screens/", StringComparison.OrdinalIgnoreCase) && !path.EndsWith("/search", StringComparison.OrdinalIgnoreCase))
                return Results.NotFound();
            // A record read by its id under a list that was written to.
            var cut = path.LastIndexOf('/');
            if (cut > 0 && store.TryGetValue(path[..cut], out var list) && list is JsonArray items)
            {
                var id = path[(cut + 1)..];
                var item = items.FirstOrDefault(i => i is JsonObject o && o.TryGetPropertyValue("id", out var v) && v?.ToString() == id);
                if (item is not null) return Answer(item.DeepClone());
            }
            // The readings are written one a path (readings/{key}) and read all together.
            if (path.EndsWith("/readings", StringComparison.OrdinalIgnoreCase) && store.Keys.Any(k => k.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase)))
                return Answer(new JsonObject(store.Where(e => e.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase))
                    .Select(e => KeyValuePair.Create(Uri.UnescapeDataString(e.Key[(path.Length + 1)..]), e.Value?.DeepClone()))));
            if (bareEmpty == "") return Results.NoContent();
            return Answer(bareEmpty is not null ? JsonNode.Parse(bareEmpty) : LooksLikeList(path) ? new JsonArray() : new JsonObject());
        case "DELETE":
            store.TryRemove(path, out _);
            return Answer(null);
        case "PUT":
        case "PATCH":
            store[path] = body?.DeepClone();
            return Answer(body);
        default: // POST: an item added to the list kept at a list's path, else the object kept there
            if (!LooksLikeList(path)) { store[path] = body?.DeepClone(); return Answer(body); }
            var kept2 = store.GetOrAdd(path, _ => new JsonArray()) as JsonArray;
            if (kept2 is null) { store[path] = body?.DeepClone(); return Answer(body); }
            if (body is JsonObject added && !added.ContainsKey("id")) added["id"] = kept2.Count + 1;
            lock (kept2) kept2.Add(body?.DeepClone());
            return Answer(body);
    }
});

app.Run();

// A route in shapes.txt reads as listed there. Otherwise a path whose last word is a plural noun reads a list (api/servicelines, api/roles/3/users);
// anything else, and a record by its id (api/users/3), reads one object (api/dashboard/me, api/clients/3/plan).
bool LooksLikeList(string path)
{
    var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
    foreach (var (list, route) in shapes)
        if (route.Length == segments.Length && route.Zip(segments).All(r => r.First == "{id}" || string.Equals(r.First, r.Second, StringComparison.OrdinalIgnoreCase)))
            return list;
    if (segments.Length > 0 && (int.TryParse(segments[^1], out _) || Guid.TryParse(segments[^1], out _))) return false;
    var last = segments.LastOrDefault(s => !int.TryParse(s, out _) && !Guid.TryParse(s, out _)) ?? "";
    return last.EndsWith('s') && !last.EndsWith("ss") && !last.EndsWith("us")
        && last is not ("settings" or "news" or "details" or "progress" or "access" or "status" or "comms");
}
