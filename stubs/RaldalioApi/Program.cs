// Stand-in for the Raldalio service, which is not in this repository. It answers the paths that Raldalio.Client calls,
// in the client's envelope (ApiResponse<T>) but for the paths it reads bare (`bare`, below), on 127.0.0.1. Sign-in is
// real against the accounts held (accounts.json, and set-ups); the probes answer from the stand-in's own state; every
// other path goes to an in-memory store that keeps what the client writes and gives it back on reads at the same path,
// with an empty list or object where nothing was written yet. A write is answered with what its caller reads
// (writes.txt): the new id, true, the list, or the record kept in the answer's type; the few answers the service works
// out (one client, view as, modules, a leave reading and the leave balances, a message preview, a To do list line
// cleared, the roster and its bookings, a shift's acts and outcome, a worked shift's review (awaiting review with its
// exceptions, proposals and suggestion; approved, approved as suggested, undone, reopened, the earlier decision kept)
// and who has shifts to check, a worker's timeline days, sick leave recorded (its shifts previewed, kept against cover,
// the worker's leave and absences), cover, a supervision and its notes, the people list and records, the positions and
// permission editor, a position's permissions changed (its holders' keys), a test person made (staff, a client with
// their main login, a family member under it, an agency) and the test clients, the sessions (the sign-ins, their last
// call, one ended), the search, the surveys sent, a complaint form sent, the holiday calendar, the timesheets (a row's
// km its shift's, a worker's day closed once its clock stops; a review list's pay runs), hours, trends, pay run, pay
// comparison and DSS periods, the fault screens, the content search, the viewers of Comms, Governance, Property,
// Residential, availability, a client's logins, training, notes, leave cover and a meeting's people, and what those
// screens add; a worker's check-in and check-out and their note, km and expense on their visit; cover's candidates,
// offers and a worker's available shifts; a person's pay run, blocks' times checked, one-day blocks and time away (its
// visits cancelled, a block removed), a shift extended, the teams' hierarchy, a team opened and its members; the
// governance registers, their people, incidents and complaints; the pharmacies added and changed, a house's place,
// edit, manager, residents and medicines board; the training list, the broadcasts' audience, those sent, shown to their
// recipients, confirmed and withdrawn, a letter's save time, a note deleted, the offices in detail) are worked out from
// what is held.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Impersonation;
using Raldalio.Application.DTOs.PublicHolidays;
using Raldalio.Application.DTOs.Search;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using Raldalio.Core.Modules;
using Raldalio.Core.Roster;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")))!;
var organisations = data["organisations"]!.AsArray();
var accounts = data["accounts"]!.AsArray();
var tickets = new ConcurrentDictionary<string, JsonNode>();            // login ticket -> account
var sessions = new ConcurrentDictionary<Guid, (JsonNode Account, string TenantId)>();
var signedIn = new ConcurrentDictionary<Guid, (JsonNode Account, string TenantId, DateTime At)>();   // every session, kept once ended
var lastSeen = new ConcurrentDictionary<Guid, DateTime>();                                         // session -> its last call
var revoked = new ConcurrentDictionary<Guid, (int Reason, string? Notes, string By)>();            // session -> how it was ended
var store = new ConcurrentDictionary<string, JsonNode?>(StringComparer.OrdinalIgnoreCase);
var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
// A type's defaults are made with none of its members required (a form's list row).
var defaults = new JsonSerializerOptions(json)
{
    TypeInfoResolver = new System.Text.Json.Serialization.Metadata.DefaultJsonTypeInfoResolver { Modifiers = { t => { foreach (var p in t.Properties) p.IsRequired = false; } } },
};
// Routes whose answer the word rule below would guess wrong: "list /api/..." or "object /api/...", and
// the record type a route reads (a list's items' type) where a write must keep it so.
var shapes = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "shapes.txt"))
    .Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split(' '))
    .Select(p => (List: p[0] == "list", Segments: p[1].Split('/', StringSplitOptions.RemoveEmptyEntries), Type: p.Length > 2 ? p[2] : null)).ToList();
// What the client reads back from each write (read off its write calls): "id", "yes", "list" or "record TYPE".
var writes = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "writes.txt"))
    .Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split(' '))
    .Select(p => (Kind: p[0], Method: p[1], Segments: p[2].Split('/', StringSplitOptions.RemoveEmptyEntries), Type: p.Length > 3 ? p[3] : null)).ToList();
var types = typeof(UserPermissionsDto).Assembly.GetExportedTypes().Concat(typeof(ModuleCatalog).Assembly.GetExportedTypes())
    .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.First());
var shifts = data["shifts"]?.AsArray() ?? [];
// Ids are handed out once across the store, after the accounts' own.
var lastId = accounts.Max(a => (int)a!["userId"]!);
// Supervision and Meeting are one shift type each, made by the service (WorkKindSettings.Addable leaves them out).
store["/api/appointment-centre/settings/types"] = new JsonArray([.. new[] { WorkCategory.Supervision, WorkCategory.Meeting }.Select(c =>
    (JsonNode)new JsonObject { ["id"] = ++lastId, ["name"] = WorkKindSettings.BehaviourName(c), ["category"] = JsonSerializer.SerializeToNode(c, json), ["isActive"] = true })]);
var started = DateTime.Now;                                            // when the accounts came into the store
var holding = new ConcurrentDictionary<Guid, int>();                  // session -> the One Client held
var viewing = new ConcurrentDictionary<Guid, JsonObject>();           // session -> the view started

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
Guid SessionIdOf(HttpRequest request) => Guid.TryParse(request.Headers["X-Session-Id"], out var id) ? id : Guid.Empty;
async Task<JsonNode?> BodyOf(HttpRequest r)
{
    if (!(r.ContentLength > 0 || r.Headers.TransferEncoding.Count > 0)) return null;
    // The client writes some bodies in its own names' case (On) and most in camel case (on).
    try { return await JsonNode.ParseAsync(r.Body, new JsonNodeOptions { PropertyNameCaseInsensitive = true }); } catch (JsonException) { return null; }
}
// A request's body read in the type its route takes (an empty body: the type's defaults).
async Task<T> AskedAs<T>(HttpRequest r) => JsonSerializer.Deserialize<T>(await BodyOf(r) ?? new JsonObject(), json)!;
JsonNode? ToNode<T>(T value) => JsonSerializer.SerializeToNode(value, json);

// The people held: the accounts, and the people written at api/users, each with what was written at
// its own path (api/users/3) laid over it; a name written there is the name.
IEnumerable<JsonObject> People() => accounts.OfType<JsonObject>()
    .Concat(store.TryGetValue("/api/users", out var u) && u is JsonArray users ? users.OfType<JsonObject>() : [])
    .Select(p => store.TryGetValue($"/api/users/{p["userId"] ?? p["id"]}", out var kept) && kept is JsonObject edit ? Edited(p, edit) : p);
JsonObject Edited(JsonObject person, JsonObject edit)
{
    var merged = (JsonObject)Merge(person, edit)!;
    if (edit.ContainsKey("firstName") || edit.ContainsKey("lastName")) { merged.Remove("name"); merged.Remove("fullName"); }
    return merged;
}
JsonObject? PersonOf(int id) => People().FirstOrDefault(p => (int?)(p["userId"] ?? p["id"]) == id);
string NameOf(JsonObject p) => (string?)p["name"] ?? (string?)p["fullName"]
    ?? string.Join(' ', new[] { (string?)p["firstName"], (string?)p["lastName"] }.Where(n => !string.IsNullOrWhiteSpace(n)));
OneClientMatchDto MatchOf(JsonObject p)
{
    var name = NameOf(p);
    return new((int)(p["userId"] ?? p["id"])!, name, string.Concat(name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => w[0])),
        DateTime.TryParse((string?)p["dateOfBirth"], out var born) ? born : null);
}

// An organisation's modules: each switchable one is on until a switch kept for it says off.
ModuleSet ModulesOf(string tenantId) => ModuleSet.From(ModuleCatalog.Switchable.Select(m => m.Key)
    .Where(k => !(store.TryGetValue($"/api/platform/modules/tenants/{tenantId}/modules/{k}", out var kept) && (bool?)kept?["on"] == false)));
// The stamp of an organisation's modules, on every answer to its sessions, changes when a switch does.
string StampOf(string tenantId) =>
    Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(string.Join(',', ModulesOf(tenantId).Keys.Order()))))[..12];
app.Use(async (context, next) =>
{
    if (SessionOf(context.Request) is { } s) context.Response.Headers[ModuleSet.StampHeader] = StampOf(s.TenantId);
    if (SessionOf(context.Request) is not null) lastSeen[SessionIdOf(context.Request)] = Raldalio.Core.Time.NzClock.Now;
    await next();
});
JsonObject OrganisationOf(JsonNode o, bool withModules)
{
    var modules = ModulesOf((string)o["id"]!);
    var answer = new JsonObject
    {
        ["tenantId"] = (string)o["id"]!, ["name"] = (string)o["name"]!, ["createdAt"] = started.ToUniversalTime(), ["services"] = modules.IsOn(ModuleCatalog.ServicesKey),
        ["modulesOn"] = ModuleCatalog.Switchable.Count(m => modules.IsOn(m.Key)), ["modulesOffered"] = ModuleCatalog.Switchable.Count,
    };
    if (withModules)
        answer["modules"] = new JsonArray(ModuleCatalog.Switchable.Select(m => (JsonNode)new JsonObject
        {
            ["key"] = m.Key, ["name"] = m.Name, ["line"] = m.Line.Length > 0 ? m.Line : m.Description, ["group"] = m.Category.ToString(),
            ["isOn"] = modules.IsOn(m.Key), ["switchable"] = true, ["needs"] = m.Requires is { Length: > 0 } needs ? string.Join(", ", needs) : null,
        }).ToArray());
    return answer;
}

// A route in writes.txt, by method and path.
(string Kind, string? Type)? WriteOf(string method, string path)
{
    var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
    foreach (var w in writes)
        if (w.Method == method && Matches(w.Segments, segments)) return (w.Kind, w.Type);
    return null;
}

// The record held for a path: kept there, else its item in the list above it, else the record above
// an action on it (api/users/3/offboarding/ticks -> api/users/3/offboarding).
JsonNode? Held(string path)
{
    if (store.TryGetValue(path, out var kept) && kept is JsonObject) return kept;
    var cut = path.LastIndexOf('/');
    if (cut <= 0) return null;
    var (parent, last) = (path[..cut], path[(cut + 1)..]);
    if (store.TryGetValue(parent, out var list) && list is JsonArray items)
        return items.FirstOrDefault(i => i is JsonObject o && o["id"]?.ToString() == last);
    return store.TryGetValue(parent, out var above) && above is JsonObject ? above : null;
}

// The list kept at a path, begun there where none is.
JsonArray ListAt(string path) => (JsonArray)store.AddOrUpdate(path, _ => new JsonArray(), (_, k) => k as JsonArray ?? new JsonArray())!;

// An item kept in a list of the record above it (api/clients/5/consents/7), or named by an action on it
// (api/clients/5/consents/7/withdraw): that list and the item.
(JsonArray List, JsonObject Item)? ListedIn(string path)
{
    var segments = path.Split('/');
    for (var n = segments.Length - 1; n >= segments.Length - 2 && n > 1; n--)
        if (store.TryGetValue(string.Join('/', segments[..n]), out var above) && above is JsonObject record)
            foreach (var list in record.Select(p => p.Value).OfType<JsonArray>())
                if (list.OfType<JsonObject>().FirstOrDefault(i => i["id"]?.ToString() == segments[n]) is { } item) return (list, item);
    return null;
}

// The request laid over what was held: a null in the request leaves what was there.
JsonNode? Merge(JsonNode? held, JsonNode? body)
{
    if (held is not JsonObject h || body is not JsonObject b) return (body ?? held)?.DeepClone();
    var merged = (JsonObject)h.DeepClone();
    foreach (var (key, value) in b)
        if (value is not null) merged[merged.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) ?? key] = value.DeepClone();
    return merged;
}

// A record in the answer's type: the type's own defaults, with each member the record gives that the
// type can read; a yes/no member of a result (Ok, Success) says the write was kept.
JsonNode? Shape(string? typeName, JsonNode? record)
{
    if (typeName is null || !types.TryGetValue(typeName, out var type)) return record?.DeepClone();
    JsonObject shaped;
    try { shaped = JsonSerializer.SerializeToNode(JsonSerializer.Deserialize("{}", type, defaults), type, json) as JsonObject ?? new(); }
    catch (Exception) { return record?.DeepClone(); }   // a type the serializer cannot make answers the record as kept
    foreach (var (key, value) in record as JsonObject ?? [])
    {
        var name = shaped.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
        if (name is null || value is null) continue;
        var before = shaped[name]?.DeepClone();
        shaped[name] = value.DeepClone();
        try { JsonSerializer.Deserialize(shaped, type, json); }
        catch (Exception) { shaped[name] = before; }   // a member the type cannot read keeps its default
    }
    foreach (var yes in new[] { "ok", "success" })
        if (shaped[yes] is JsonValue v && v.GetValueKind() is JsonValueKind.False) shaped[yes] = true;
    return shaped;
}

app.MapGet("/api/health", () => Results.Ok(new { status = "Healthy" }));
app.MapGet("/api/maintenance/status", () => Results.Json(new { isInMaintenance = false }, json));
app.MapGet("/api/connectivity", (HttpRequest r) => SessionOf(r) is null ? Fail(401, "Signed out") : Ok(new JsonObject { ["connected"] = true }));
app.MapGet("/api/auth/validate", (HttpRequest r) => SessionOf(r) is null ? Fail(401, "Signed out") : Ok(true));

// The sign-ins held: the accounts, and those set up from an invitation (below), each with the
// password it signs in with now, so a password reset or set up here is the one sign-in checks.
var setUps = new JsonArray();
IEnumerable<JsonNode> SignIns() => accounts.Concat(setUps).OfType<JsonNode>();
bool Named(JsonNode a, string? name) => name is { Length: > 0 }
    && (string.Equals((string?)a["username"], name, StringComparison.OrdinalIgnoreCase) || string.Equals((string?)a["email"], name, StringComparison.OrdinalIgnoreCase));

app.MapPost("/api/auth/login", async (HttpRequest r) =>
{
    var body = (await JsonNode.ParseAsync(r.Body))!;
    var name = (string?)body["username"] ?? (string?)body["email"];
    var password = (string?)body["password"];
    var account = SignIns().FirstOrDefault(a => password is not null && Named(a, name)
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
    signedIn[sessionId] = (account, tenantId, Raldalio.Core.Time.NzClock.Now);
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

// A forgotten password, signed out: the service finds the sign-in by its name or email, keeps a code
// for it and sends it by email or text (here it is written to the log), saying the same whether or
// not the name is an account's; the code, once, with a new password sets it. A new code replaces
// the last. A code typed on its own (no reset id) is found by the name it was asked for.
var resets = new ConcurrentDictionary<Guid, (JsonNode Account, string Code)>();
app.MapPost("/api/auth/password-reset/start", async (HttpRequest r) =>
{
    var body = await BodyOf(r);
    Enum.TryParse<PasswordResetChannel>(body?["channel"]?.ToString(), true, out var channel);
    var account = SignIns().FirstOrDefault(a => Named(a, ((string?)body?["name"])?.Trim()));
    var to = (string?)account?[channel == PasswordResetChannel.Text ? "mobile" : "email"];
    var resetId = Guid.NewGuid();
    if (account is not null && to is { Length: > 0 })
    {
        foreach (var old in resets.Where(e => e.Value.Account == account)) resets.TryRemove(old.Key, out _);
        resets[resetId] = (account, RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6"));
        Console.WriteLine($"Password reset code for {account["username"]}, by {(channel == PasswordResetChannel.Text ? "text" : "email")} to {to}: {resets[resetId].Code}");
    }
    return Results.Json(ToNode(new StartPasswordResetResponse(true, resetId, PasswordResetRules.Sent(channel))), json);
});
app.MapPost("/api/auth/password-reset/finish", async (HttpRequest r) =>
{
    var body = await BodyOf(r);
    Guid.TryParse((string?)body?["resetId"], out var resetId);
    var held = resets.FirstOrDefault(e => resetId != Guid.Empty ? e.Key == resetId : Named(e.Value.Account, ((string?)body?["name"])?.Trim()));
    if (held.Value.Account is not { } account)
        return Results.Json(ToNode(new FinishPasswordResetResponse(false, PasswordResetRules.StartAgainSays, CodeRefused: true, ErrorCode: PasswordResetCodes.StartAgain)), json);
    if (PasswordResetRules.CleanCode((string?)body?["code"]) != held.Value.Code)
        return Results.Json(ToNode(new FinishPasswordResetResponse(false, PasswordResetRules.WrongCodeSays, CodeRefused: true, ErrorCode: PasswordResetCodes.WrongCode)), json);
    resets.TryRemove(held.Key, out _);
    account["password"] = (string?)body?["newPassword"];
    return Results.Json(ToNode(new FinishPasswordResetResponse(true, Username: (string?)account["username"])), json);
});

// Admin, Access: the logins, one a person held, with the sign-in they have; and a person's invitation.
// An invitation sent keeps a code for the person with the organisation that sent it and the apps it
// switches on, replacing the last, and the service sends it by email or text (here it is written to
// the log) or gives it back to hand over. Cancelling it is the store's (DELETE).
JsonNode? SignInOf(int userId) => SignIns().FirstOrDefault(a => (int?)a["userId"] == userId);
app.MapGet("/api/access/users", (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    return Ok(new JsonArray([.. People().Where(p => InOrganisation(p, s.TenantId)).Select(p =>
    {
        var (name, signIn) = (NameOf(p).Split(' ', 2), SignInOf(IdOf(p)));
        return ToNode(new Raldalio.Application.DTOs.Access.AccessUserDto
        {
            UserId = IdOf(p), Username = (string?)signIn?["username"] ?? "", FirstName = name[0], LastName = name.Length > 1 ? name[1] : "",
            Email = (string?)p["email"], RoleName = (string?)RoleOf(p)?["roleName"] ?? "", RoleRank = (int?)RoleOf(p)?["rank"] ?? 0, PCActive = signIn is not null,
            IsTestUser = (bool?)p["isTestUser"] == true,
        });
    })]));
});
app.MapGet("/api/access/users/{id:int}/invitation", (HttpRequest r, int id) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    if (PersonOf(id) is not { } person) return Fail(404, "That person was not found.");
    var signIn = SignInOf(id);
    var sent = store.TryGetValue($"/api/access/users/{id}/invitation", out var kept) ? kept : null;
    return Ok(ToNode(new Raldalio.Application.DTOs.Access.InvitationStateDto
    {
        State = signIn is not null ? "SetUp" : sent is not null ? "Waiting" : "NotInvited",
        Line = signIn is not null ? $"Has an account, and signs in as {signIn["username"]}."
            : sent is not null ? $"Invited. The code works once, until {(DateTime)sent["sent"]! + AccountSetUpRules.InvitationLife:d MMM yyyy}."
            : "No account yet. An invitation lets them set one up.",
        LastSent = sent is null ? null : $"Sent {(DateTime)sent["sent"]!:d MMM yyyy, h:mm tt}, {((string?)sent["channel"])?.ToLowerInvariant()}",
        SignInName = (string?)signIn?["username"], AccountEmail = (string?)signIn?["email"], AccountMobile = (string?)signIn?["mobile"],
        CanInvite = signIn is null, HasEmail = person["email"] is not null, HasMobile = person["mobileNumber"] is not null,
        PersonalEmail = (string?)person["email"], Apps = (sent ?? signIn)?["apps"]?.Deserialize<Raldalio.Core.Access.AppTicks>(json) ?? Raldalio.Core.Access.AppTicks.None,
    }));
});
app.MapPost("/api/access/users/{id:int}/invitation", async (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (PersonOf(id) is not { } person) return Fail(404, "That person was not found.");
    var body = await BodyOf(r);
    var channel = (string?)body?["channel"] ?? "Hand";
    var to = channel == "Email" ? (string?)person["email"] : channel == "Text" ? (string?)person["mobileNumber"] : null;
    var code = AccountSetUpRules.MakeCode();
    store[$"/api/access/users/{id}/invitation"] = new JsonObject
    {
        ["userId"] = id, ["setUpCode"] = code, ["tenantId"] = s.TenantId, ["apps"] = body?["apps"]?.DeepClone(), ["channel"] = channel, ["sent"] = DateTime.Now,
    };
    Console.WriteLine($"Invitation code for {NameOf(person)}, {(to is null ? "to hand over" : $"by {channel.ToLowerInvariant()} to {to}")}: {AccountSetUpRules.Format(code)}");
    return Ok(ToNode(new Raldalio.Application.DTOs.Access.SendInvitationResultDto(true, to is null
        ? $"Give {NameOf(person)} this code. It works once, for {(int)AccountSetUpRules.InvitationLife.TotalDays} days." : $"The invitation is on its way to {to}.", to is null ? AccountSetUpRules.Format(code) : null)));
});

// Make a test person (ACCESS_TEST_PEOPLE): a person held as one payroll adds (api/users), in the organisation, flagged a
// test person, their first name after [TEST], with the tagged copy of the mailbox given (+test and their id): staff in the
// lowest staff position held, a client in the lowest client position with their own main login, a family member with a
// login under a test client's main login (as a client's logins keep them, below), an agency a contractor. Nothing is
// sent: they are listed in People and Logins, not yet set up. The test clients are the test people held as clients, each
// with whether it has its main login.
IEnumerable<Raldalio.Application.DTOs.Access.TestClientChoiceDto> TestClients((JsonNode Account, string TenantId) s) => People()
    .Where(p => (bool?)p["isTestUser"] == true && InOrganisation(p, s.TenantId) && KindOf(p) == UserType.Client)
    .Select(p => new Raldalio.Application.DTOs.Access.TestClientChoiceDto(IdOf(p), NameOf(p), LoginsOf(IdOf(p), s).Main is not null));
app.MapGet("/api/access/test-people/clients", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out") : Ok(ToNode(TestClients(s).ToList())));
app.MapPost("/api/access/test-people", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (!Holds(s.Account, Permissions.Access.TestPeople)) return Fail(403, "You do not have permission to make test people.");
    var asked = await AskedAs<Raldalio.Application.DTOs.Access.MakeTestPersonRequest>(r);
    var (kind, mailbox) = (asked.Kind ?? "", asked.Email?.Trim() ?? "");
    var (at, family) = (mailbox.IndexOf('@'), kind == Raldalio.Application.DTOs.Access.TestPersonKinds.Family);
    var client = family ? TestClients(s).FirstOrDefault(c => c.ClientId == asked.ClientId && c.HasMainLogin) : null;
    IResult Refuse(string words) => Ok(ToNode(new Raldalio.Application.DTOs.Access.MakeTestPersonResultDto(false, words)));
    if (!Raldalio.Application.DTOs.Access.TestPersonKinds.All.Contains(kind)) return Refuse("Choose the kind of test person.");
    if (string.IsNullOrWhiteSpace(asked.FirstName) || at <= 0) return Refuse("Give their name and the email of a mailbox you can read.");
    if (family && client is null) return Refuse("Choose a test client with their own login.");
    var type = kind switch { "Staff" => UserType.Staff, "Client" => UserType.Client, "Family" => UserType.ContactPerson, _ => UserType.Contractor };
    var role = type is UserType.Staff or UserType.Client ? Roles().Where(o => (((int?)o["roleType"] ?? 0) & (int)(type == UserType.Client ? RoleType.Client : RoleType.Staff)) != 0)
        .MinBy(o => (int?)o["rank"] ?? 0) : null;
    var id = Interlocked.Increment(ref lastId);
    var email = $"{mailbox[..at].Split('+')[0]}+test{id:D4}{mailbox[at..]}";
    var person = new JsonObject
    {
        ["id"] = id, ["firstName"] = $"[TEST] {asked.FirstName.Trim()}", ["lastName"] = asked.LastName?.Trim() ?? "", ["email"] = email, ["mobileNumber"] = asked.Mobile,
        ["roleId"] = role?["id"]?.DeepClone(), ["userType"] = (int)type, ["organisations"] = new JsonArray(s.TenantId), ["isTestUser"] = true, ["createdAt"] = DateTime.Now,
    };
    var people = ListAt("/api/users");
    lock (people) people.Add(person);
    if (type == UserType.Client || family)
    {
        var logins = LoginsOf(client?.ClientId ?? id, s);
        var row = new Raldalio.Application.DTOs.Access.ClientLoginRowDto
        {
            Id = Interlocked.Increment(ref lastId), PersonId = id, Name = NameOf(person), IsClient = !family, On = true, CreatedAt = DateTime.Now,
            Kind = family ? Raldalio.Core.People.ClientLoginKind.Family : Raldalio.Core.People.ClientLoginKind.Client, Ticks = (uint)Raldalio.Core.People.ClientLoginTicks.All,
            TickLabels = [.. Raldalio.Core.People.ClientLoginRules.Shown(Raldalio.Core.People.ClientLoginTicks.All).Select(t => t.Label)],
        };
        row.KindLabel = row.Kind.ToString();
        if (family) logins.Under.Add(row); else logins.Main = row;
        store[$"/api/clients/{client?.ClientId ?? id}/logins"] = ToNode(logins);
    }
    return Ok(ToNode(new Raldalio.Application.DTOs.Access.MakeTestPersonResultDto(true,
        $"{NameOf(person)} is made, a test person with the email {email}. They are not set up yet: send them an invitation from their record.", id, NameOf(person), email)));
});

// Sessions: the organisation's sign-ins, held as desktop sessions (no team), each with who signed in, when, when it last
// called (online within the five minutes the pane counts), and active until signed out or ended. The viewer may end one
// who may revoke sessions and outranks its person (RankRules); ending it signs it out, and it is listed as revoked, with
// its reason, notes and who ended it. One already over is not ended again.
bool MayEnd(JsonNode viewer, JsonNode account) => Holds(viewer, Permissions.Access.RevokeSessions) && RankRules.OutranksOrSelf(
    (int)viewer["userId"]!, (int)viewer["roleRank"]!, (int)account["userId"]!, (int)account["roleRank"]!, (bool?)viewer["isSuperAdmin"] == true);
app.MapGet("/api/access/sessions", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(new JsonArray([.. signedIn.Where(e => e.Value.TenantId == s.TenantId).Select(e =>
    {
        var (a, seen, active) = (e.Value.Account, lastSeen.GetValueOrDefault(e.Key, e.Value.At), sessions.ContainsKey(e.Key));
        var ended = revoked.TryGetValue(e.Key, out var end) ? end : ((int Reason, string? Notes, string By)?)null;
        return ToNode(new Raldalio.Application.DTOs.Access.AccessMobileSessionDto
        {
            Id = e.Key, UserId = (int)a["userId"]!, UserFullName = (string)a["name"]!, RoleName = (string?)a["roleName"] ?? "", RoleRank = (int?)a["roleRank"],
            Channel = "Desktop", DeviceName = "Desktop", Platform = "", ActivatedAt = e.Value.At, LastSeenAt = seen,
            Status = active ? Raldalio.Application.DTOs.Access.SessionStatuses.Active
                : ended is null ? Raldalio.Application.DTOs.Access.SessionStatuses.SignedOut : Raldalio.Application.DTOs.Access.SessionStatuses.Revoked,
            IsOnline = active && Raldalio.Core.Time.NzClock.Now - seen < TimeSpan.FromMinutes(5),
            RevokeReason = ended?.Reason ?? 0, RevokeNotes = ended?.Notes, RevokedByName = ended?.By, CanManage = MayEnd(s.Account, a),
        });
    })])));
app.MapPost("/api/access/sessions/{id:guid}/revoke", async (HttpRequest r, Guid id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (!signedIn.TryGetValue(id, out var held) || held.TenantId != s.TenantId) return Fail(404, "That session was not found.");
    if (!MayEnd(s.Account, held.Account)) return Fail(403, "You do not have permission to end this session.");
    var asked = await AskedAs<Raldalio.Application.DTOs.Access.RevokeSessionRequest>(r);
    if (!sessions.TryRemove(id, out _)) return Fail(409, "That session had already ended.");
    revoked[id] = (asked.Reason, asked.Notes, (string)s.Account["name"]!);
    return Ok(true);
});

// Setting up from an invitation code, signed out: the invitation held for the code gives the person
// and the organisation; the email they give is proved with a code sent there (here written to the
// log); the finish gives the person a sign-in, in the organisation that invited them, with the name
// and password they chose, and uses the invitation up.
JsonObject? InvitationOf(JsonNode? body) => AccountSetUpRules.Normalise((string?)body?["code"]) is { } code
    ? store.Values.OfType<JsonObject>().FirstOrDefault(i => (string?)i["setUpCode"] == code) : null;
bool NameFree(string name) => !SignIns().Any(a => string.Equals((string?)a["username"], name, StringComparison.OrdinalIgnoreCase));
string? NameRefused(string name) => AccountSetUpRules.NameProblem(name) ?? (NameFree(name) ? null : AccountSetUpRules.NameTaken);
bool EmailCodeRight(JsonObject? invitation, JsonNode? body) => invitation?["emailCode"] is not null
    && (string?)invitation["emailCode"] == AccountSetUpRules.NormaliseEmailCode((string?)body?["emailCode"])
    && string.Equals((string?)invitation["email"], ((string?)body?["email"])?.Trim(), StringComparison.OrdinalIgnoreCase);
app.MapPost("/api/auth/set-up/check", async (HttpRequest r) =>
{
    if (InvitationOf(await BodyOf(r)) is not { } invitation || PersonOf((int)invitation["userId"]!) is not { } person)
        return Results.Json(ToNode(new SetUpCodeResponse(false, Refusal: AccountSetUpRules.CodeNotValid)), json);
    var name = NameOf(person).Split(' ', 2);
    var suggested = AccountSetUpRules.Suggest(name[0], name.Length > 1 ? name[1] : "");
    return Results.Json(ToNode(new SetUpCodeResponse(true, name[0], (string?)organisations.FirstOrDefault(o => (string?)o!["id"] == (string?)invitation["tenantId"])?["name"],
        suggested.Length == 0 ? null : new[] { suggested }.Concat(AccountSetUpRules.Alternatives(suggested)).FirstOrDefault(NameFree),
        (string?)person["email"], (string?)person["mobileNumber"])), json);
});
app.MapPost("/api/auth/set-up/name", async (HttpRequest r) =>
{
    var name = ((string?)(await BodyOf(r))?["name"])?.Trim() ?? "";
    var refused = NameRefused(name);
    return Results.Json(ToNode(new SetUpNameResponse(refused is null, refused,
        refused == AccountSetUpRules.NameTaken ? [.. AccountSetUpRules.Alternatives(name).Where(NameFree).Take(3)] : null)), json);
});
app.MapPost("/api/auth/set-up/email-code", async (HttpRequest r) =>
{
    var body = await BodyOf(r);
    var email = ((string?)body?["email"])?.Trim() ?? "";
    if (InvitationOf(body) is not { } invitation) return Results.Json(ToNode(new SetUpEmailResponse(false, AccountSetUpRules.CodeNotValid)), json);
    if (SignIns().Any(a => Named(a, email))) return Results.Json(ToNode(new SetUpEmailResponse(false, AccountSetUpRules.EmailTaken)), json);
    (invitation["email"], invitation["emailCode"]) = (email, AccountSetUpRules.MakeEmailCode());
    Console.WriteLine($"Set-up email code for {email}: {invitation["emailCode"]}");
    return Results.Json(ToNode(new SetUpEmailResponse(true, $"A code is on its way to {email}. It works for {(int)AccountSetUpRules.EmailCodeLife.TotalMinutes} minutes.")), json);
});
app.MapPost("/api/auth/set-up/email-check", async (HttpRequest r) =>
{
    var body = await BodyOf(r);
    var right = EmailCodeRight(InvitationOf(body), body);
    return Results.Json(ToNode(new SetUpEmailCheckResponse(right, right ? null : AccountSetUpRules.EmailCodeWrong)), json);
});
app.MapPost("/api/auth/set-up/finish", async (HttpRequest r) =>
{
    var body = await BodyOf(r);
    var name = ((string?)body?["name"])?.Trim() ?? "";
    IResult Refuse(string words, string? field) => Results.Json(ToNode(new SetUpFinishResponse(false, Refusal: words, Field: field)), json);
    if (InvitationOf(body) is not { } invitation || PersonOf((int)invitation["userId"]!) is not { } person) return Refuse(AccountSetUpRules.CodeNotValid, null);
    if (!EmailCodeRight(invitation, body)) return Refuse(AccountSetUpRules.EmailCodeWrong, "emailCode");
    if (NameRefused(name) is { } refused) return Refuse(refused, "name");
    var role = RoleOf(person);
    lock (setUps) setUps.Add(new JsonObject
    {
        ["userId"] = IdOf(person), ["userAccountId"] = Guid.NewGuid().ToString(), ["username"] = name, ["email"] = (string?)invitation["email"],
        ["mobile"] = (string?)body?["mobile"], ["password"] = (string?)body?["password"], ["name"] = NameOf(person),
        ["organisations"] = new JsonArray((string?)invitation["tenantId"]), ["roleId"] = (int?)person["roleId"] ?? 0,
        ["roleName"] = (string?)role?["roleName"] ?? "", ["roleRank"] = (int?)role?["rank"] ?? 0, ["isSuperAdmin"] = false,
        ["userType"] = IsClient(person) ? "Client" : "Staff", ["rostered"] = !IsClient(person), ["permissions"] = role?["permissionKeys"]?.DeepClone() ?? new JsonArray(),
        ["apps"] = invitation["apps"]?.DeepClone(),
    });
    store.TryRemove($"/api/access/users/{IdOf(person)}/invitation", out _);
    return Results.Json(ToNode(new SetUpFinishResponse(true, name)), json);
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
    var modules = ModulesOf(s.TenantId);
    dto.Modules = [.. modules.Keys];
    dto.ModulesStamp = StampOf(s.TenantId);
    dto.AppointmentsOn = modules.IsOn(ModuleCatalog.AppointmentsKey);
    dto.MedicationsOn = modules.IsOn(ModuleCatalog.MedicationsKey);
    dto.ReachesHouse = modules.IsOn(ModuleCatalog.HousesKey);
    dto.ReadsPolicies = modules.IsOn("DOCUMENTS");
    dto.OneClientId = holding.TryGetValue(SessionIdOf(r), out var held) ? held : null;
    return Ok(JsonSerializer.SerializeToNode(dto, json));
});

// One Client: the clients on the worker's shifts now (the shifts kept in accounts.json), one started
// where there is one, and the client held by the session.
app.MapPost("/api/one-client/from-shift", (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var now = TimeOnly.FromDateTime(DateTime.Now);
    var clients = shifts.Where(f => (int)f!["workerId"]! == (int)s.Account["userId"]!
            && TimeOnly.Parse((string)f["from"]!) <= now && now <= TimeOnly.Parse((string)f["to"]!))
        .SelectMany(f => f!["clientIds"]!.AsArray().Select(id => PersonOf((int)id!))).OfType<JsonObject>().Select(MatchOf).Distinct().ToList();
    if (clients.Count == 1) holding[SessionIdOf(r)] = clients[0].UserId;
    return Ok(ToNode(new OneClientFromShiftDto(clients.Count == 1 ? clients[0] : null, clients)));
});
app.MapPost("/api/one-client/start", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var id = (int?)(await BodyOf(r))?["userId"];
    if (id is null || PersonOf(id.Value) is not { } person) return Fail(404, "That client was not found.");
    holding[SessionIdOf(r)] = id.Value;
    return Ok(ToNode(MatchOf(person)));
});
app.MapPost("/api/one-client/stop", (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    holding.TryRemove(SessionIdOf(r), out _);
    return Ok(true);
});

// View as: the positions are the roles held (Roles, below), their holders the people kept with that role.
app.MapGet("/api/impersonation/available-roles", (HttpRequest r) =>
    Results.Json(new JsonArray(Roles()
        .Select(o => ToNode(new ImpersonatableRoleDto((int)o["id"]!, (string?)o["roleName"] ?? "", (int?)o["rank"] ?? 0, o["permissionKeys"]?.AsArray().Count ?? 0))).ToArray()), json));
app.MapGet("/api/impersonation/available-users", (HttpRequest r, int? roleId) =>
    Results.Json(new JsonArray(People().Where(p => roleId is null || (int?)p["roleId"] == roleId)
        .Select(p => ToNode(new ImpersonatableUserDto((int)(p["userId"] ?? p["id"])!, NameOf(p), (string?)p["email"] ?? "",
            (string?)p["roleName"] ?? "", (int?)p["roleRank"] ?? 0, "", (int?)p["roleId"] ?? 0))).ToArray()), json));
app.MapPost("/api/impersonation/role/start", async (HttpRequest r) =>
{
    var id = (int?)(await BodyOf(r))?["roleId"];
    var role = Roles().FirstOrDefault(o => (int?)o["id"] == id);
    if (SessionOf(r) is null || role is null)
        return Results.Json(ToNode(new StartRoleImpersonationResponse(false, id, null, null, "There is no such position.")), json);
    viewing[SessionIdOf(r)] = new JsonObject { ["roleId"] = id, ["roleName"] = (string?)role["roleName"], ["rank"] = (int?)role["rank"] };
    return Results.Json(ToNode(new StartRoleImpersonationResponse(true, id, (string?)role["roleName"], (int?)role["rank"], null)), json);
});
app.MapPost("/api/impersonation/start", async (HttpRequest r) =>
{
    var body = await BodyOf(r);
    var id = (int?)body?["targetUserId"];
    if (SessionOf(r) is null || id is null || PersonOf(id.Value) is not { } person)
        return Results.Json(ToNode(new StartImpersonationResponse(false, id, null, null, "There is no such person.")), json);
    var allowWrites = (bool?)body?["allowWrites"] ?? false;
    viewing[SessionIdOf(r)] = new JsonObject { ["userId"] = id, ["name"] = NameOf(person), ["roleName"] = (string?)person["roleName"] };
    return Results.Json(ToNode(new StartImpersonationResponse(true, id, NameOf(person), (string?)person["roleName"], null, allowWrites)), json);
});
app.MapGet("/api/impersonation/role/status", (HttpRequest r) =>
    Results.Json(ToNode(viewing.TryGetValue(SessionIdOf(r), out var v) && v["roleId"] is not null
        ? new RoleImpersonationStatusResponse(true, (int?)v["roleId"], (string?)v["roleName"], (int?)v["rank"])
        : new RoleImpersonationStatusResponse(false, null, null, null)), json));
app.MapGet("/api/impersonation/status", (HttpRequest r) =>
    Results.Json(ToNode(viewing.TryGetValue(SessionIdOf(r), out var v) && v["userId"] is not null
        ? new ImpersonationStatusResponse(true, (int?)v["userId"], (string?)v["name"], (string?)v["roleName"])
        : new ImpersonationStatusResponse(false, null, null, null)), json));
foreach (var stop in new[] { "/api/impersonation/role/stop", "/api/impersonation/stop" })
    app.MapPost(stop, (HttpRequest r) => Results.Json(ToNode(new StopImpersonationResponse(viewing.TryRemove(SessionIdOf(r), out _), null)), json));

// The organisations in accounts.json, each set up when the stand-in started, with its modules as switched.
app.MapGet("/api/platform/modules/tenants", (HttpRequest r) =>
    SessionOf(r) is null ? Fail(401, "Signed out") : Ok(new JsonArray(organisations.Select(o => (JsonNode)OrganisationOf(o!, false)).ToArray())));
app.MapGet("/api/platform/modules/tenants/{id}", (HttpRequest r, string id) =>
    SessionOf(r) is null ? Fail(401, "Signed out")
    : organisations.FirstOrDefault(o => string.Equals((string)o!["id"]!, id, StringComparison.OrdinalIgnoreCase)) is { } o ? Ok(OrganisationOf(o, true))
    : Fail(404, "No such organisation."));
app.MapPut("/api/platform/modules/tenants/{id}/modules/{key}", async (HttpRequest r, string id, string key) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var body = await BodyOf(r);
    var on = (bool?)body?["on"] ?? false;
    var module = ModuleCatalog.ByKey(key);
    if (module is null || !ModuleCatalog.Switchable.Contains(module))
        return Ok(new JsonObject { ["status"] = (int)Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchStatus.NotFound, ["module"] = key, ["message"] = "No such part." });
    var was = ModulesOf(id).IsOn(module.Key);
    store[$"/api/platform/modules/tenants/{id}/modules/{module.Key}"] = body?.DeepClone();
    return Ok(new JsonObject
    {
        ["status"] = (int)(was == on ? Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchStatus.NothingToChange : Raldalio.Application.DTOs.PlatformAdmin.ModuleSwitchStatus.Switched),
        ["module"] = module.Key, ["data"] = on ? "on" : "off",
    });
});

// A person's leave balances: kept at their own path, else their row in the payroll balances kept, else none moved
// yet; with a card for each kind of balance (one made here is worked out to today).
(JsonObject Person, JsonArray? Staff, JsonObject? Row) LeaveOf(int userId)
{
    var staff = Held("/api/payroll/balances")?["staff"] as JsonArray;
    var row = staff?.OfType<JsonObject>().FirstOrDefault(o => (int?)o["userId"] == userId);
    var person = (JsonObject)Shape("LeaveBalanceStaffDto", Held($"/api/leave-balances/{userId}") ?? row
        ?? new JsonObject { ["userId"] = userId, ["name"] = PersonOf(userId) is { } p ? NameOf(p) : "" })!;
    var cards = person["cards"]!.AsArray();
    foreach (var kind in Enum.GetValues<Raldalio.Core.Payroll.LeaveBalanceType>().Distinct().Where(k => !cards.Any(c => (int?)c?["type"] == (int)k)).ToList())
        cards.Add(Shape("LeaveBalanceCardDto", new JsonObject { ["type"] = (int)kind, ["watermark"] = DateTime.Today }));
    return (person, staff, row);
}
// Payroll's leave balances: the organisation's staff held (not clients), each with the balances LeaveOf works out for them.
app.MapGet("/api/payroll/balances", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(new JsonObject
    {
        ["today"] = DateTime.Today,
        ["staff"] = new JsonArray([.. StaffOf(s.TenantId).Select(p => (JsonNode)LeaveOf(IdOf(p)).Person)]),
    }));
// Address lookup, a plain stand-in for the geocoder the service asks (a register of the country's addresses, which
// cannot be held here): what is typed is the one match, with no coordinates, and its details are its parts as written
// (street, suburb, then the city with its postcode).
app.MapGet("/api/geocode/autocomplete", (HttpRequest r) => SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(ToNode(r.Query["q"].ToString().Trim() is { Length: > 0 } typed ? [new Raldalio.Application.DTOs.Geocoding.AddressSuggestionDto(typed, null, null)] : Array.Empty<object>())));
app.MapGet("/api/geocode/details", (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var parts = r.Query["address"].ToString().Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
    var town = parts.Length > 1 ? parts[^1] : "";
    var postCode = town.Split(' ')[^1] is { Length: 4 } last && last.All(char.IsDigit) ? last : "";
    return Ok(ToNode(new Raldalio.Application.DTOs.Geocoding.AddressDetailsDto(null, null, parts.FirstOrDefault() ?? "",
        parts.Length > 2 ? parts[1] : "", town[..^postCode.Length].Trim(), postCode)));
});
app.MapGet("/api/leave-balances/{userId:int}", (HttpRequest r, int userId) => SessionOf(r) is null ? Fail(401, "Signed out")
    : PersonOf(userId) is null ? Fail(404, "That person was not found.") : Ok(LeaveOf(userId).Person));

// A leave balance adjusted: the person's balances kept, the named one moved by the adjustment (its balance row made
// where it had none), and the adjustment kept first in its ledger.
app.MapPost("/api/leave-balances/{userId:int}/{type}/adjust", async (HttpRequest r, int userId, string type) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    if (!Enum.TryParse<Raldalio.Core.Payroll.LeaveBalanceType>(type, true, out var kind)) return Fail(400, "No such balance.");
    var body = await BodyOf(r);
    var path = $"/api/leave-balances/{userId}";
    var (person, staff, row) = LeaveOf(userId);
    var card = person["cards"]!.AsArray().OfType<JsonObject>().First(c => (int?)c["type"] == (int)kind);
    double Of(string k) => (double?)card[k] ?? 0;
    var (accrued, earned) = ((double?)body?["accruedAdjustment"] ?? 0, (double?)body?["earnedAdjustment"] ?? 0);
    var ledgerRow = new Raldalio.Application.DTOs.Payroll.LeaveLedgerRowDto
    {
        Id = Interlocked.Increment(ref lastId), DateAdjusted = DateTime.Today, LastUpdated = DateTime.Now, AccruedOpeningBalance = Of("accrued"),
        EarnedOpeningBalance = Of("entitled"), AccruedAdjustment = accrued, EarnedAdjustment = earned, AccruedClosingBalance = Of("accrued") + accrued,
        EarnedClosingBalance = Of("entitled") + earned, Description = (string?)body?["description"], ByHand = true,
    };
    card["balanceId"] ??= Interlocked.Increment(ref lastId);
    card["accrued"] = ledgerRow.AccruedClosingBalance;
    card["entitled"] = ledgerRow.EarnedClosingBalance;
    card["total"] = Of("accrued") + Of("entitled");
    card["available"] = Of("total") - Of("taken");
    store[path] = person.DeepClone();
    var ledger = ListAt($"{path}/{type}/history");
    lock (ledger) ledger.Insert(0, ToNode(ledgerRow));
    if (row is not null) staff![staff.IndexOf(row)] = person.DeepClone();
    return Ok(person);
});

// Public holidays: the calendar is this year and next, changed by an administrator or whoever decides public holidays;
// its days are the organisation's own (in the calendar, by their row id), which the roster's holidays list from today on.
var ownHolidays = new ConcurrentDictionary<int, HolidayCalendarDayDto>();
app.MapGet("/api/publicholidays/calendar", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(new HolidayCalendarDto
    {
        From = new DateTime(DateTime.Today.Year, 1, 1), To = new DateTime(DateTime.Today.Year + 1, 12, 31),
        Days = [.. ownHolidays.Values.OrderBy(d => d.Date)], CanChange = Holds(s.Account, Permissions.Payroll.DecidePublicHolidays),
    })));
async Task<IResult> SaveHoliday(HttpRequest r, int id)
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    if (r.Method == "PUT" && !ownHolidays.ContainsKey(id)) return Fail(404, "That holiday was not found.");
    var asked = await AskedAs<SaveOwnHolidayRequest>(r);
    ownHolidays[id] = new HolidayCalendarDayDto
    {
        Date = asked.Date.Date, Name = asked.Name.Trim(), Kind = HolidayCalendarKind.Company, Priced = true, Paid = true, RowId = id,
        Recurring = asked.Recurring, MovesOffWeekend = asked.MovesOffWeekend,
    };
    return Ok(ToNode(new HolidayCalendarWriteResultDto { Ok = true, Added = r.Method == "POST" ? 1 : 0 }));
}
app.MapPost("/api/publicholidays/calendar/own", (HttpRequest r) => SaveHoliday(r, Interlocked.Increment(ref lastId)));
app.MapPut("/api/publicholidays/calendar/own/{id:int}", (HttpRequest r, int id) => SaveHoliday(r, id));
app.MapDelete("/api/publicholidays/calendar/own/{id:int}", (HttpRequest r, int id) => SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(ToNode(ownHolidays.TryRemove(id, out _) ? new HolidayCalendarWriteResultDto { Ok = true } : HolidayCalendarWriteResultDto.Refused("That holiday was not found."))));
app.MapGet("/api/appointment-centre/holidays", (HttpRequest r, DateTime? date) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var days = ownHolidays.Values.Where(d => d.Date >= DateTime.Today).OrderBy(d => d.Date).Select(d => new ApptHolidayRosterDayDto { Date = d.Date, Name = d.Name }).ToList();
    return Ok(ToNode(new ApptHolidayRosterDto { Date = date?.Date ?? days.FirstOrDefault()?.Date, Days = days, CanChange = ViewerOf(s.Account).CanChange }));
});

// The timesheets, and a worker's or a client's shifts to review: the shifts booked (kept here, booked on the roster below)
// in the days asked, as the roster reads them, a row each, over the whole From-To asked; the timesheets' workers are
// those on the shifts, a page of them (skip, take) with the rows they work (the open ones on the first); a row's km paid is
// its shift's (the km its worker recorded), and a worker's day figures its rows' km paid, the day closed once its clock
// has stopped (JourneyRules.ClosesAt on the roster's defaults). The review list's pay runs are the pay fortnights its
// From-To touches, read as the pay run reads one (below), with the worker's day figures; the people read have their sick
// days kept (SickOf, below) as their absences, as the roster and a timeline day have.
var booked = new ConcurrentDictionary<string, ApptBookRequest>();
var outcomes = new ConcurrentDictionary<(string Key, int? ClientId), ApptSetOutcomeRequest>(); // a booking's outcomes recorded (below): the shift's, a client's
var visits = new ConcurrentDictionary<string, (List<Raldalio.Core.Entities.Tenant.Roster.ApptAttendanceEvent> Taps, List<ApptHistoryRowDto> Notes, List<ApptKmDecideRequest> Km, List<int> Expenses)>(); // a worker's acts on their visit (below)
var coverOffers = new ConcurrentDictionary<(string Key, int WorkerId), ApptOfferDto>(); // an open seat's offers and answers (Cover's people, below), a worker's latest
var decisions = new ConcurrentDictionary<string, (ApptApproveRequest Asked, string By, DateTime At)>(); // a shift's decision at review (below), and
var earlier = new ConcurrentDictionary<string, (ApptApproveRequest Asked, string By, DateTime At)>();   // the one before it was reopened
var sickKept = new ConcurrentBag<(int WorkerId, DateTime Start, DateTime End)>(); // a worker's sick days kept (off sick, below)
IEnumerable<ApptReviewRowDto> RowsIn(DateTime from, DateTime to, bool canChange, Func<ApptBookRequest, bool> whose) => booked
    .Where(k => k.Value.Start < to.Date.AddDays(1) && k.Value.End > from.Date && whose(k.Value)).OrderBy(k => k.Value.Start)
    .Select(k => DetailOf(k.Key, k.Value, canChange)).Select(d => new ApptReviewRowDto { Type = "shift", Shift = d, KmPaid = d.Mileage?.KmPaid, Suggestion = SuggestionOf(d) });
app.MapGet("/api/appointment-centre/review/list", (HttpRequest r, DateTime from, DateTime to, int? workerId, int? clientId) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var viewer = ViewerOf(s.Account);
    var rows = RowsIn(from, to, viewer.CanChange, b => workerId is int w ? b.Staff.Any(x => x.WorkerId == w) : clientId is not int c || b.Clients.Any(x => x.ClientId == c)).ToList();
    var runs = new List<ApptPayRunDto>();
    for (var run = FortnightOf(from.Date).Shown; run.Start <= to.Date; run = FortnightOf(run.End.Date.AddDays(1)).Shown) runs.Add(PayRunOf(run));
    return Ok(ToNode(new ApptReviewListDto
    {
        From = from.Date, To = to.Date, ClientId = clientId, CanReview = viewer.CanReview, Rows = rows, PayRuns = runs,
        Days = [.. DayFiguresOf(rows).Where(d => workerId is int w && d.WorkerId == w)],
        Absences = [.. SickOf(workerId is int w ? [w] : clientId is int c ? [c] : rows.Select(x => x.Shift.Card.WorkerId ?? 0), from.Date, to.Date.AddDays(1))],
    }));
});
app.MapGet("/api/appointment-centre/timesheets", (HttpRequest r, DateTime from, DateTime to, int? teamId, int? skip, int? take) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var rows = RowsIn(from, to, ViewerOf(s.Account).CanChange, _ => true).ToList();
    var workers = rows.Select(x => x.Shift.Card).Where(c => c.WorkerId is not null).GroupBy(c => c.WorkerId!.Value)
        .Select(g => new ApptTimesheetWorkerDto { Id = g.Key, Name = g.First().WorkerName ?? "" }).OrderBy(w => w.Name).ThenBy(w => w.Id).ToList();
    var page = workers.Skip(skip ?? 0).Take(take ?? workers.Count).ToList();
    return Ok(ToNode(new ApptTimesheetsDto
    {
        From = from.Date, To = to.Date, TeamId = teamId, WorkerCount = workers.Count, Workers = page,
        Rows = [.. rows.Where(x => x.Shift.Card.WorkerId is int w ? page.Any(p => p.Id == w) : (skip ?? 0) == 0)],
        Days = [.. DayFiguresOf(rows)], Absences = [.. SickOf(page.Select(p => p.Id), from.Date, to.Date.AddDays(1))],
    }));
});
IEnumerable<ApptReviewDayFiguresDto> DayFiguresOf(IEnumerable<ApptReviewRowDto> rows) => rows.Where(x => x.Shift.Card.WorkerId is not null)
    .GroupBy(x => (Worker: x.Shift.Card.WorkerId!.Value, x.Shift.Card.Start.Date)).Select(g => new ApptReviewDayFiguresDto
    {
        WorkerId = g.Key.Worker, Date = g.Key.Date, KmPaid = g.Sum(x => x.KmPaid ?? 0),
        Closed = DateTime.Now >= ClosesOn(g.Select(x => x.Shift)),
    });
DateTime? ClosesOn(IEnumerable<ApptShiftDetailDto> day) => JourneyRules.ClosesAt([.. day.Select(x => new JourneyRules.Stop(x.Card.Key, x.Card.Start, x.Card.End,
    x.Attendance?.OutAt, x.Card.PlaceId, WorkKmPolicy.ClaimedOnly, false, false))], RosterSettings.Defaults);
// A worker's timeline: each date asked (from to to) a day, with the worker's shifts booked that day opened as the shift
// read opens them, and closed as the timesheets' day figures close it; 404 where there is no such person.
app.MapGet("/api/appointment-centre/timeline", (HttpRequest r, int workerId, DateTime from, DateTime to) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (PersonOf(workerId) is not { } p) return Fail(404, "That person was not found.");
    var (canChange, me) = (ViewerOf(s.Account).CanChange, (int)s.Account["userId"]!);
    return Ok(ToNode(new ApptTimelineDto
    {
        WorkerId = workerId, WorkerName = NameOf(p), From = from.Date, To = to.Date,
        Days = [.. Enumerable.Range(0, Math.Max((to.Date - from.Date).Days + 1, 0)).Select(n => from.Date.AddDays(n)).Select(d =>
        {
            var shifts = booked.Where(k => k.Value.Start.Date == d && k.Value.Staff.Any(w => w.WorkerId == workerId)).OrderBy(k => k.Value.Start)
                .Select(k => DetailOf(k.Key, k.Value, canChange, me)).ToList();
            var closes = ClosesOn(shifts);
            return new ApptReviewDayDto { WorkerId = workerId, WorkerName = NameOf(p), Date = d, Shifts = shifts, ClosesAt = closes, Closed = DateTime.Now >= closes,
                Absences = [.. SickOf([workerId], d, d.AddDays(1))] };
        })],
    }));
});

// A shift's review: a booked shift with a worker that has ended and is not yet decided awaits review (AttendanceRules), with
// the exceptions its taps give, the outcome and cut proposed from them and, for a viewer who can change the roster, the
// decision to make; its row carries ReviewRules' suggestion. Approved, the decision sent is kept (the shift decided, paid its
// booked hours, or to the cut sent, where its outcome pays) and read back in its words with who approved it and when; Approve
// suggested approves each key sent that has a suggestion as it says. Undo and Reopen put it back to awaiting review, Reopen
// keeping the decision for Keep earlier to put back. Each is at a new version; a version sent other than the booking's is
// refused as a change made meanwhile. Who has shifts to check: the workers of the shifts worked in the days asked (else up
// to today), with those days and how many await review.
ShiftState StateOf(string key) => decisions.ContainsKey(key) ? ShiftState.Confirmed : ShiftState.Planned;
string WordsOf(ApptApproveRequest q) => q.Sick ? "Sick" : q.ClientCancelled ? "Client cancelled" : OutcomeRules.Name(q.Outcome);
ApptShiftDetailDto Reviewed(string key, ApptBookRequest b, ApptShiftDetailDto d, bool canChange)
{
    var a = AttendanceRules.Summarise(VisitOf(key).Taps);
    d.Exceptions = [.. AttendanceRules.Exceptions(b.Start, b.End, Works(b, d.Card.WorkerId ?? 0), d.Card.Outcome, a, RosterSettings.Defaults, DateTime.Now)
        .Select(f => new ApptExceptionDto { Code = f.Code, Text = f.Text })];
    (d.Proposed, d.ProposedCut, d.CutChoices, d.CanDecide) = (AttendanceRules.ProposedOutcome(a), AttendanceRules.ProposedCutOf(b.Start, b.End, a),
        [.. AttendanceRules.CutChoices(b.Start, b.End)], canChange && d.Card.AwaitsReview);
    if (d.Card.AwaitsReview && earlier.TryGetValue(key, out var was)) (d.CanKeepEarlier, d.EarlierDecision) = (true, WordsOf(was.Asked));
    if (decisions.TryGetValue(key, out var now))
        (d.Decision, d.ApprovedByName, d.ApprovedAt, d.AttendanceBasis, d.ReviewNote, d.CanUndo, d.PaidHours) = (WordsOf(now.Asked), now.By, now.At,
            now.Asked.Basis, now.Asked.Note!, canChange, ShiftRules.OutcomePays(now.Asked.Outcome) ? ((now.Asked.CutAt ?? b.End) - b.Start).TotalHours : 0);
    return d;
}
ApptSuggestionDto? SuggestionOf(ApptShiftDetailDto d) => d.Card.AwaitsReview
    && ReviewRules.Suggest([.. d.Exceptions.Select(e => e.Code)], d.Card.Start, d.Card.End, d.Attendance?.OutAt, false) is { } g
    ? new() { Kind = g.Kind, Label = g.Label, CutAt = g.CutAt, PaidHours = ((g.CutAt ?? d.Card.End) - d.Card.Start).TotalHours } : null;
IResult Decide(HttpRequest r, string key, int? version, Action<JsonNode> act)
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (!booked.TryGetValue(key, out var b)) return Fail(404, "That shift was not found.");
    if (version is { } v && v != b.Version) return Ok(ToNode(new ApptWriteResultDto { Problem = Raldalio.Client.Appointments.DetailWrites.StaleLead + "." }));
    act(s.Account);
    b.Version++;
    return Ok(ToNode(new ApptWriteResultDto { Shift = DetailOf(key, b, ViewerOf(s.Account).CanChange) }));
}
app.MapPost("/api/appointment-centre/review/approve", async (HttpRequest r) =>
{
    var q = await AskedAs<ApptApproveRequest>(r);
    return Decide(r, q.Key, q.Version, a => decisions[q.Key] = (q, (string)a["name"]!, DateTime.Now));
});
app.MapPost("/api/appointment-centre/review/undo", async (HttpRequest r) =>
{
    var q = await AskedAs<ApptUndoRequest>(r);
    return Decide(r, $"s{q.ShiftId}", q.Version, a => decisions.TryRemove($"s{q.ShiftId}", out _));
});
app.MapPost("/api/appointment-centre/review/reopen", async (HttpRequest r) =>
{
    var q = await AskedAs<ApptReopenRequest>(r);
    return Decide(r, q.Key, q.Version, a => { if (decisions.TryRemove(q.Key, out var was)) earlier[q.Key] = was; });
});
app.MapPost("/api/appointment-centre/review/keep-earlier", async (HttpRequest r) =>
{
    var q = await AskedAs<ApptReopenRequest>(r);
    return Decide(r, q.Key, q.Version, a => { if (earlier.TryRemove(q.Key, out var was)) decisions[q.Key] = was; });
});
app.MapPost("/api/appointment-centre/review/approve-suggested", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var (asked, canChange, done) = (await AskedAs<ApptApproveSuggestedRequest>(r), ViewerOf(s.Account).CanChange, new ApptApproveSuggestedResultDto());
    foreach (var key in asked.Keys.Distinct())
    {
        if (!booked.TryGetValue(key, out var b) || SuggestionOf(DetailOf(key, b, canChange)) is not { } g) continue;
        if (asked.Versions?.TryGetValue(key, out var v) == true && v != b.Version) { done.Refused.Add(Raldalio.Client.Appointments.DetailWrites.StaleLead + "."); continue; }
        decisions[key] = (new() { Key = key, Version = b.Version, CutAt = g.CutAt }, (string)s.Account["name"]!, DateTime.Now);
        b.Version++;
        done.Approved.Add(int.Parse(key[1..]));
        done.PaidHours += g.PaidHours;
    }
    return Ok(ToNode(done));
});
app.MapGet("/api/appointment-centre/review/workers", (HttpRequest r, DateTime? from, DateTime? to) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var worked = RowsIn(from ?? DateTime.MinValue, to ?? DateTime.Today, ViewerOf(s.Account).CanChange, _ => true)
        .Select(x => x.Shift.Card).Where(c => c.WorkerId is not null && c.End <= DateTime.Now).ToList();
    return Ok(ToNode(new ApptReviewWorkersDto
    {
        From = (from ?? worked.Select(c => c.Start).DefaultIfEmpty(DateTime.Today).Min()).Date, To = (to ?? DateTime.Today).Date,
        Workers = [.. worked.GroupBy(c => c.WorkerId!.Value).Select(g => new ApptReviewWorkerDto
            { Id = g.Key, Name = g.First().WorkerName ?? "", Days = [.. g.Select(c => c.Start.Date).Distinct()], ToCheck = g.Count(c => c.AwaitsReview) }).OrderBy(w => w.Name)],
    }));
});

// A new starter's messages: the invitation's wording kept, to each way the person can be reached.
app.MapPost("/api/forms/sending/preview", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var body = await BodyOf(r);
    var wording = Held("/api/comms/setup/invitation");
    var (name, email, mobile) = ((string?)body?["name"], (string?)body?["email"], (string?)body?["mobile"]);
    var blockers = new JsonArray();
    if (string.IsNullOrWhiteSpace(name)) blockers.Add("There is no name.");
    if (string.IsNullOrWhiteSpace(email) && string.IsNullOrWhiteSpace(mobile)) blockers.Add("There is no email address or mobile number to send to.");
    var messages = new JsonArray();
    if (!string.IsNullOrWhiteSpace(email))
        messages.Add(ToNode(new Raldalio.Application.DTOs.Forms.PreviewMessageDto("invitation", "Email", email,
            (string?)wording?["subject"] ?? "", (string?)wording?["email"] ?? "", wording is not null, null!)));
    if (!string.IsNullOrWhiteSpace(mobile))
        messages.Add(ToNode(new Raldalio.Application.DTOs.Forms.PreviewMessageDto("invitation", "Text", mobile,
            null!, (string?)wording?["text"] ?? "", wording is not null, null!)));
    return Ok(Shape("InvitePreviewDto", new JsonObject
    {
        ["canSend"] = blockers.Count == 0, ["blockers"] = blockers, ["messages"] = messages,
        ["to"] = string.Join(" · ", new[] { email, mobile }.Where(t => !string.IsNullOrWhiteSpace(t))),
    }));
});

// A line cleared from the To do list: the lines of that form, or of that approved payment, leave the
// list kept.
IResult ClearLines(HttpRequest r, string field, int id)
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    if (store.TryGetValue("/api/manager/to-do-list", out var kept) && kept is JsonArray lines)
        lock (lines) foreach (var line in lines.Where(l => (int?)l?[field] == id).ToList()) lines.Remove(line);
    return Ok(true);
}
app.MapPost("/api/forms/{id:int}/clear", (HttpRequest r, int id) => ClearLines(r, "formRecordId", id));
app.MapPost("/api/manager/to-do-list/payment/{id:int}/clear", (HttpRequest r, int id) => ClearLines(r, "paymentInformationId", id));

// DSS sheets: an area's sheet for the month asked, with the items kept for that area and month (added at
// region/items, each keyed in by hand); no houses are held in an area.
app.MapGet("/api/residential/dss-sheets/region", (HttpRequest r, ResidentialRegion region, int month, int year) => SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(ToNode(new Raldalio.Application.DTOs.Residential.RegionalDssSheetDto
    {
        Region = region, Month = month, Year = year,
        Items = [.. (store.TryGetValue("/api/residential/dss-sheets/region/items", out var kept) && kept is JsonArray held ? held.OfType<JsonObject>() : [])
            .Select(i => (Id: (int?)i["id"] ?? 0, Item: i.Deserialize<Raldalio.Application.DTOs.Residential.AddAreaDssItemRequest>(json)!))
            .Where(i => (i.Item.Region, i.Item.Month, i.Item.Year) == (region, month, year))
            .Select(i => new Raldalio.Application.DTOs.Residential.DssCommentSheetItemDto
            {
                Id = i.Id, ClientId = i.Item.ClientId, ClientName = i.Item.ClientId is int c && PersonOf(c) is { } p ? NameOf(p) : null, EventType = i.Item.EventType,
                EventDate = i.Item.EventDate, EndDate = i.Item.EndDate, Description = i.Item.Description, ManualEntry = true,
            })],
    })));

// Pay run: the pay fortnight asked (its start), else the open run's. Fortnights are the halves of the 28-day pay periods,
// counted from where they are with no pay calendar (HoursRules.CalendarlessAnchor); no pay run is made or ended here, so the
// open run (PayRunOrder.Open) is the fortnight that ended last.
// The fortnight before the one shown is the one holding the day before it.
(Raldalio.Core.Payroll.PayFortnight Shown, Raldalio.Core.Payroll.PayFortnight Open, Raldalio.Core.Payroll.PayFortnight Before) FortnightOf(DateTime? start)
{
    var fortnights = Raldalio.Core.Payroll.PayPeriods.Fortnights(Raldalio.Core.Payroll.PayPeriods.Cycle(HoursRules.CalendarlessAnchor,
        (start > DateTime.Today ? start.Value : DateTime.Today).AddDays(Raldalio.Core.Payroll.PayPeriods.PeriodDays)));
    var open = Raldalio.Core.Payroll.PayRunOrder.Open([], fortnights, DateTime.Today)!;
    var shown = start is { } s ? Raldalio.Core.Payroll.PayPeriods.Starting(fortnights, s) ?? Raldalio.Core.Payroll.PayPeriods.Containing(fortnights, s)! : open;
    return (shown, open, Raldalio.Core.Payroll.PayPeriods.Containing(fortnights, shown.Start.AddDays(-1))!);
}
Raldalio.Application.DTOs.Payroll.PayFortnightDto FortnightDto(Raldalio.Core.Payroll.PayFortnight f) =>
    new() { Start = f.Start, End = f.End, PeriodStart = f.PeriodStart, PeriodEnd = f.PeriodEnd, Half = f.Half, PayDay = f.PayDay, Label = f.Label };
app.MapGet("/api/payroll/pay-run/period", (HttpRequest r, DateTime? start) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var (shown, open, _) = FortnightOf(start);
    return Ok(ToNode(new Raldalio.Application.DTOs.Payroll.PayRunPeriodDto { Fortnight = FortnightDto(shown), OpenStart = open.Start, OpenLabel = open.Label }));
});

// Pay comparison, everyone's and one person's: the pay fortnight asked, else the open run's, against the one before it,
// as the pay run reads them; no pay lines are held, so nobody differs.
app.MapGet("/api/payroll/comparison", (HttpRequest r, DateTime? start) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var (shown, _, before) = FortnightOf(start);
    return Ok(ToNode(new Raldalio.Application.DTOs.Payroll.PayComparisonDto { ReadAt = DateTime.Now, This = FortnightDto(shown), Last = FortnightDto(before) }));
});
app.MapGet("/api/payroll/comparison/{userId:int}", (HttpRequest r, int userId, DateTime? start) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var (shown, _, before) = FortnightOf(start);
    return Ok(ToNode(new Raldalio.Application.DTOs.Payroll.PayComparisonPersonDto
    {
        StaffId = userId, Name = PersonOf(userId) is { } p ? NameOf(p) : "", This = FortnightDto(shown), Last = FortnightDto(before),
    }));
});

// A person's pay run (a worker's, a client's, else everyone's): the pay fortnight holding the date (above), where it stands on
// today's date with no pay run ended (ReviewRules.StateOf, no fence), and the figures of the shifts booked in it (as the
// timesheets read them) that were worked by now: those awaiting review are still to check and their hours delivered; the
// hours of all whose outcome pays (ShiftRules.OutcomePays) are paid.
ApptPayRunDto PayRunOf(Raldalio.Core.Payroll.PayFortnight run) =>
    new() { Start = run.Start, End = run.End, State = ReviewRules.StateOf(run, DateTime.Today, null), PayDay = run.PayDay, Label = run.Label };
app.MapGet("/api/appointment-centre/pay-run", (HttpRequest r, DateTime date, int? workerId, int? clientId) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var run = FortnightOf(date).Shown;
    var worked = RowsIn(run.Start, run.End, false, b => workerId is int w ? b.Staff.Any(x => x.WorkerId == w) : clientId is not int c || b.Clients.Any(x => x.ClientId == c))
        .Select(x => x.Shift.Card).Where(c => c.End <= DateTime.Now).ToList();
    double Hours(IEnumerable<ApptShiftCardDto> cards) => cards.Sum(c => (c.End - c.Start).TotalHours);
    return Ok(ToNode(new ApptPersonSummaryDto
    {
        PayRun = PayRunOf(run),
        ToCheck = worked.Count(c => c.AwaitsReview), DeliveredHours = Hours(worked.Where(c => c.AwaitsReview)), PaidHours = Hours(worked.Where(c => ShiftRules.OutcomePays(c.Outcome))),
    }));
});

// Who on file holds an NHI number: a person kept with it, else nobody (no data).
app.MapGet("/api/users/nhi-holder", (HttpRequest r, string? number) =>
    SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(People().FirstOrDefault(p => number is { Length: > 0 } && string.Equals((string?)p["nhiNumber"], number, StringComparison.OrdinalIgnoreCase)) is { } holder
        ? Shape("NhiHolderDto", new JsonObject { ["userId"] = holder["userId"]?.DeepClone() ?? holder["id"]?.DeepClone(), ["name"] = NameOf(holder) }) : null));

// The positions held: the accounts' own, and those written at api/roles, each with the name, rank, band and rostered
// written at its own path (api/roles/2) laid over it.
IEnumerable<JsonObject> Roles() => accounts.OfType<JsonObject>().GroupBy(a => (int)a["roleId"]!)
    .Select(g => new JsonObject
    {
        ["id"] = g.Key, ["roleName"] = (string?)g.First()["roleName"], ["rank"] = (int?)g.First()["roleRank"],
        ["roleType"] = (int)((string?)g.First()["userType"] == "Client" ? RoleType.Client : RoleType.Staff),
        ["authorityLevel"] = (int)(g.Any(a => (bool?)a["isSuperAdmin"] == true) ? AuthorityLevel.SystemAdmin
            : (string?)g.First()["userType"] == "Client" ? AuthorityLevel.Client : AuthorityLevel.Staff),
        ["permissionKeys"] = g.First()["permissions"]?.DeepClone(),
    })
    .Concat(store.TryGetValue("/api/roles", out var kept) && kept is JsonArray roles ? roles.OfType<JsonObject>() : [])
    .Select(o => store.TryGetValue($"/api/roles/{o["id"]}", out var e) && e is JsonObject edit ? (JsonObject)Merge(o, new JsonObject
    {
        ["roleName"] = edit["roleName"]?.DeepClone(), ["rank"] = edit["rank"]?.DeepClone(), ["authorityLevel"] = edit["authorityLevel"]?.DeepClone(), ["rostered"] = edit["rostered"]?.DeepClone(),
    })! : o);
// A position's band as the client names it (AuthorityOption.For): a band of AuthorityOption.All by its own name, not
// another name of its value (Management, not Managerial), the administrator's position in Administration; and a list
// of permission keys as held.
string BandOf(JsonObject o) => (AuthorityLevel)((int?)o["authorityLevel"] ?? 0) is var level && level == AuthorityLevel.SystemAdmin
    ? nameof(AuthorityLevel.Administration) : Raldalio.Client.Admin.AuthorityOption.All.Any(a => a.Level == level) ? level.GetDisplayName() : level.ToString();
List<string> KeysOf(JsonNode? keys) => keys is JsonArray k ? [.. k.Select(x => (string)x!)] : [];
int IdOf(JsonObject p) => (int)(p["userId"] ?? p["id"])!;
JsonObject? RoleOf(JsonObject p) => Roles().FirstOrDefault(r => (int?)r["id"] == (int?)p["roleId"]);
// A client by the account's kind, else by its position's kind.
bool IsClient(JsonObject p) => p["userType"] is JsonValue t && t.TryGetValue<string>(out var kind) ? kind == "Client"
    : (((int?)RoleOf(p)?["roleType"] ?? 0) & (int)RoleType.Client) != 0;
// A person's kind as it was saved; else a service client, or a client where the account's "clientKind" says so, or staff.
UserType KindOf(JsonObject p) => p["userType"] is JsonValue v && v.TryGetValue<int>(out var saved) && saved > 0 ? (UserType)saved
    : !IsClient(p) ? UserType.Staff : (string?)p["clientKind"] == "Client" ? UserType.Client : UserType.ServiceClient;
// The organisation's staff held, and the offices kept on Visitors.
IEnumerable<JsonObject> StaffOf(string tenantId) => People().Where(p => InOrganisation(p, tenantId) && !IsClient(p));
IEnumerable<JsonObject> OfficesHeld() => (store.GetValueOrDefault("/api/visitors/offices") as JsonArray ?? []).OfType<JsonObject>();
// Visitors' offices in detail (the Offices tab) are the offices kept there.
app.MapGet("/api/visitors/offices/detail", (HttpRequest r) => SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(new JsonArray([.. OfficesHeld().Select(o => o.DeepClone())])));
bool InOrganisation(JsonObject p, string tenantId) =>
    p["organisations"] is not JsonArray orgs || orgs.Any(o => string.Equals((string?)o, tenantId, StringComparison.OrdinalIgnoreCase));

// The people list: a row for each person held, narrowed by the words and kinds asked for, and its counts.
List<JsonObject> PeopleAsked(HttpRequest r, string tenantId)
{
    var search = r.Query["search"].ToString();
    var kinds = r.Query["userTypes"].Select(t => int.TryParse(t, out var k) ? k : 0).ToList();
    return People().Where(p => InOrganisation(p, tenantId))
        .Where(p => search.Length == 0 || NameOf(p).Contains(search, StringComparison.OrdinalIgnoreCase)
            || ((string?)p["email"])?.Contains(search, StringComparison.OrdinalIgnoreCase) == true)
        .Where(p => kinds.Count == 0 || kinds.Contains((int)KindOf(p))).ToList();
}
app.MapGet("/api/users/facets", (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var held = PeopleAsked(r, s.TenantId);
    return Ok(ToNode(new UserFacetsDto
    {
        Current = held.Count, Active = held.Count, Clients = held.Count(IsClient), Staff = held.Count(p => !IsClient(p)),
        Positions = [.. held.GroupBy(p => (string?)RoleOf(p)?["roleName"] ?? "").Where(g => g.Key.Length > 0).Select(g => new UserFacetBucketDto(g.Key, g.Count()))],
    }));
});
app.MapGet("/api/users", (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var rows = PeopleAsked(r, s.TenantId)
        .Select(p => (JsonNode)new JsonObject
        {
            ["id"] = IdOf(p), ["userAccountId"] = p["userAccountId"]?.DeepClone(), ["fullName"] = NameOf(p), ["legalName"] = NameOf(p),
            ["email"] = (string?)p["email"] ?? "", ["phone"] = (string?)p["mobileNumber"] ?? "", ["address"] = "",
            ["userType"] = (int)KindOf(p), ["roleId"] = (int?)p["roleId"] ?? 0,
            ["roleName"] = (string?)RoleOf(p)?["roleName"] ?? "", ["authorityLevel"] = (int?)RoleOf(p)?["authorityLevel"] ?? 0,
            ["isActive"] = true, ["status"] = (int)UserStatus.Active, ["languageIds"] = new JsonArray(), ["languageNames"] = new JsonArray(),
            ["alerts"] = new JsonArray(), ["position"] = IsClient(p) ? null : (string?)RoleOf(p)?["roleName"],
        }).ToList();
    if (!(int.TryParse(r.Query["page"], out var page) && int.TryParse(r.Query["pageSize"], out var size) && page > 0 && size > 0))
        return Ok(new JsonArray([.. rows]));
    return Ok(new JsonObject
    {
        ["items"] = new JsonArray([.. rows.Skip((page - 1) * size).Take(size)]), ["totalCount"] = rows.Count, ["page"] = page, ["pageSize"] = size,
    });
});

// A person's record: what is held of them, with what was written at their own path laid over it.
app.MapGet("/api/users/{id:int}", (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (PersonOf(id) is not { } p) return Fail(404, "That person was not found.");
    var name = NameOf(p).Split(' ', 2);
    var held = new JsonObject
    {
        ["id"] = id, ["userAccountId"] = p["userAccountId"]?.DeepClone(), ["userType"] = (int)KindOf(p),
        ["firstName"] = name[0], ["lastName"] = name.Length > 1 ? name[1] : "", ["fullName"] = NameOf(p), ["email"] = (string?)p["email"] ?? "",
        ["roleId"] = (int?)p["roleId"] ?? 0, ["roleName"] = (string?)RoleOf(p)?["roleName"] ?? "", ["isActive"] = true, ["status"] = (int)UserStatus.Active,
        ["createdAt"] = p["createdAt"]?.DeepClone() ?? JsonValue.Create(started),   // else kept since the stand-in started
        ["canEdit"] = (bool?)s.Account["isSuperAdmin"] == true,   // the record may be changed by whoever manages (as on the roster)
    };
    foreach (var (key, value) in p)
        if (key is not ("password" or "permissions" or "organisations" or "userType") && value is not null && !held.ContainsKey(key)) held[key] = value.DeepClone();
    return Ok(Shape("UserDetailDto", Merge(held, store.TryGetValue($"/api/users/{id}", out var kept) ? kept : null)));
});

// The positions: each held, with how many people hold it.
app.MapGet("/api/roles/positions", (HttpRequest r) =>
    SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(new JsonArray([.. Roles().Select(o => ToNode(new Raldalio.Application.DTOs.Roles.PositionSummaryDto
    {
        RoleId = (int)o["id"]!, RoleName = (string?)o["roleName"] ?? "", Rank = (int?)o["rank"] ?? 0,
        AuthorityLevel = BandOf(o), AuthorityOrder = (int?)o["authorityLevel"] ?? 0,
        HolderCount = People().Count(p => (int?)p["roleId"] == (int?)o["id"]), IsActive = (bool?)o["isActive"] ?? true,
        Rostered = (bool?)o["rostered"] ?? (((int?)o["roleType"] ?? 0) & (int)RoleType.Client) == 0,
        BundleCount = o["bundleIds"] is JsonArray b ? b.Count : 0, DirectKeyCount = o["permissionKeys"] is JsonArray k ? k.Count : 0,
    }))])));

// The permission editor: the positions held, each with its band and keys, and each band of AuthorityOption.All with the
// defaults kept for it (api/roles/band-defaults/{band}), both changed by a viewer who may manage positions; and every key
// Raldalio.Core.Permissions declares, named by its key, under the class that declares it.
var permissionEntries = typeof(Permissions).GetNestedTypes().SelectMany(t => t.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(string))
    .Select(f => new Raldalio.Application.DTOs.Roles.PermissionEntryDto((string)f.GetRawConstantValue()!, (string)f.GetRawConstantValue()!, t.Name, ""))).ToList();
app.MapGet("/api/roles/permission-editor", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(new Raldalio.Application.DTOs.Roles.PermissionEditorDto
    {
        Bands = [.. Raldalio.Client.Admin.AuthorityOption.All.Select(a => new Raldalio.Application.DTOs.Roles.BandDefaultsDto
        {
            AuthorityLevel = a.Level.ToString(), CanEdit = Holds(s.Account, Permissions.TenantAdmin.ManageRoles),
            Keys = KeysOf(Held($"/api/roles/band-defaults/{a.Level}")?["keys"]),
        })],
        Permissions = permissionEntries,
        Positions = [.. Roles().Select(o => new Raldalio.Application.DTOs.Roles.PermissionSubjectDto
        {
            RoleId = (int)o["id"]!, RoleName = (string?)o["roleName"] ?? "", Rank = (int?)o["rank"] ?? 0,
            AuthorityLevel = BandOf(o),
            HolderCount = People().Count(p => (int?)p["roleId"] == (int?)o["id"]),
            Keys = KeysOf(o["permissionKeys"]), CanEdit = Holds(s.Account, Permissions.TenantAdmin.ManageRoles),
        })],
    })));
// A position's key set saved, by a viewer who may manage positions: the keys its holders' sign-ins hold, and so the
// position's (Roles, from the accounts), or kept on the position where it was added here (api/roles).
app.MapPut("/api/roles/{id:int}/key-set", async (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (!Holds(s.Account, Permissions.TenantAdmin.ManageRoles)) return Fail(403, "Changing a position's permissions needs the right to manage positions.");
    if (Roles().All(o => (int?)o["id"] != id)) return Fail(404, "That position was not found.");
    var keys = (await AskedAs<Raldalio.Application.DTOs.Roles.UpdateKeySetRequest>(r)).Keys.Distinct().ToList();
    var held = new JsonArray([.. keys.Select(k => (JsonNode)k)]);
    foreach (var holder in SignIns().Where(a => (int?)a["roleId"] == id)) holder["permissions"] = held.DeepClone();
    foreach (var added in (store.GetValueOrDefault("/api/roles") as JsonArray ?? []).OfType<JsonObject>().Where(o => (int?)o["id"] == id)) added["permissionKeys"] = held.DeepClone();
    return Ok(ToNode(new Raldalio.Application.DTOs.Roles.KeySetResultDto { Keys = keys }));
});

// A position's pane: the position held, with who holds it and its keys.
app.MapGet("/api/roles/{id:int}/bundles", (HttpRequest r, int id) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    if (Roles().FirstOrDefault(o => (int?)o["id"] == id) is not { } o) return Fail(404, "That position was not found.");
    var holders = People().Where(p => (int?)p["roleId"] == id).Select(NameOf).ToList();
    return Ok(ToNode(new Raldalio.Application.DTOs.Roles.PositionBundlesDto
    {
        RoleId = id, RoleName = (string?)o["roleName"] ?? "", Rank = (int?)o["rank"] ?? 0, AuthorityLevel = BandOf(o),
        HolderCount = holders.Count, Holders = holders, EffectiveKeys = KeysOf(o["permissionKeys"]),
    }));
});

// The palette's search: the people held whose name or email holds the words, and the positions named so.
app.MapGet("/api/screens/search", (HttpRequest r, string? term, int? people) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var words = (term ?? "").Trim();
    bool Has(string? text) => words.Length > 0 && text?.Contains(words, StringComparison.OrdinalIgnoreCase) == true;
    var hits = People().Where(p => InOrganisation(p, s.TenantId) && (Has(NameOf(p)) || Has((string?)p["email"]))).Take(people ?? 6)
        .Select(p => new PersonSearchHitDto(IdOf(p), NameOf(p), KindOf(p), true, true,
            (string?)RoleOf(p)?["roleName"], [Has(NameOf(p)) ? new SearchMatchField("name", "Name", NameOf(p), true)
                : new SearchMatchField("email", "Email", (string?)p["email"] ?? "", true)]))
        .ToList();
    var positions = Roles().Where(o => Has((string?)o["roleName"]))
        .Select(o => new PositionSearchHitDto((int)o["id"]!, (string?)o["roleName"] ?? "", BandOf(o),
            People().Count(p => (int?)p["roleId"] == (int?)o["id"]))).ToList();
    return Ok(ToNode(new GlobalSearchDto(hits, positions, [])));
});

// The palette's search of what is written about people: the notes and journals held (api/users/{id}/notes,
// api/clients/{id}/plan/journals) whose text holds the words, and the goals and support needs of the plans held
// (api/clients/{id}/plan) and the alerts held (api/users/{id}/alerts) likewise, of the organisation's people; each
// list there, empty where none.
app.MapGet("/api/search/content", (HttpRequest r, string? q) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var words = (q ?? "").Trim();
    bool Has(string? text) => words.Length > 0 && text?.Contains(words, StringComparison.OrdinalIgnoreCase) == true;
    // The items held at a person's path, in its list (a record's notes, a plan's goals by id) or as the list itself.
    IEnumerable<(int Id, string Name, JsonObject Item)> HeldAt(string route, string list) => store
        .Where(e => Matches(route.Split('/'), e.Key.Split('/', StringSplitOptions.RemoveEmptyEntries)))
        .Select(e => (Person: int.TryParse(e.Key.Split('/')[3], out var id) ? PersonOf(id) : null, Held: e.Value is JsonObject o && o[list] is { } l ? l : e.Value))
        .Where(e => e.Person is not null && InOrganisation(e.Person, s.TenantId))
        .SelectMany(e => (e.Held is JsonArray a ? a : e.Held is JsonObject o ? o.Select(kv => kv.Value) : []).OfType<JsonObject>()
            .Select(i => (IdOf(e.Person!), NameOf(e.Person!), i)));
    List<ContentHitDto> Plan(MyPlanObjectiveType kind) => [.. HeldAt("api/clients/{id}/plan", "goals")
        .Where(g => (g.Item["kind"]?.Deserialize<MyPlanObjectiveType>(json) ?? default) == kind && Has((string?)g.Item["statement"]))
        .Select(g => new ContentHitDto((int?)g.Item["objectiveId"] ?? 0, g.Id, g.Name, (string?)g.Item["statement"] ?? "", (string?)g.Item["category"] ?? "",
            g.Item["createdOn"]?.Deserialize<DateTime?>(json), $"/people/{g.Id}?tab=plan&view=goal&item={g.Item["objectiveId"]}"))];
    return Ok(ToNode(new ContentSearchDto(
        [.. HeldAt("api/users/{id}/notes", "notes").Where(n => Has((string?)n.Item["title"]) || Has((string?)n.Item["body"]))
            .Select(n => new ContentHitDto((int?)n.Item["id"] ?? 0, n.Id, n.Name, (string?)n.Item["title"] ?? "", (string?)n.Item["body"] ?? "",
                n.Item["date"]?.Deserialize<DateTime?>(json), $"/people/{n.Id}?tab=notes&open=view:note:{n.Item["id"]}"))],
        [.. HeldAt("api/clients/{id}/plan/journals", "items").Where(j => Has((string?)j.Item["text"]))
            .Select(j => new ContentHitDto((int?)j.Item["id"] ?? 0, j.Id, j.Name, (string?)j.Item["type"] ?? "", (string?)j.Item["text"] ?? "",
                j.Item["written"]?.Deserialize<DateTime?>(json), $"/people/{j.Id}?tab=dashboard&feed=journals&entry={j.Item["id"]}"))],
        Plan(MyPlanObjectiveType.Goal), Plan(MyPlanObjectiveType.SupportNeed),
        [.. HeldAt("api/users/{id}/alerts", "alerts").Select(a => (a.Id, a.Name, a.Item, Type: (a.Item["alertType"]?.Deserialize<AlertType>(json) ?? default).ToString()))
            .Where(a => Has(a.Type) || Has((string?)a.Item["note"]))
            .Select(a => new ContentHitDto((int?)a.Item["id"] ?? 0, a.Id, a.Name, a.Type, (string?)a.Item["note"] ?? "", null, $"/people/{a.Id}"))])));
});

// Who a message can be addressed to: the organisation's people held that the search finds (as the people
// list's); none for no search.
app.MapGet("/api/mail/people", (HttpRequest r, string? search) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    return Ok(ToNode((search is { Length: > 0 } ? PeopleAsked(r, s.TenantId) : [])
        .Select(p => new Raldalio.Application.DTOs.Mail.MailPersonPickDto
        {
            UserId = IdOf(p), Name = NameOf(p), FirstName = NameOf(p).Split(' ')[0], Position = (string?)RoleOf(p)?["roleName"],
            IsClient = IsClient(p), IsYou = IdOf(p) == (int)s.Account["userId"]!,
        }).ToList()));
});

// The roster: the shifts booked (api/appointment-centre/book), each kept whole as it was asked for
// under its key, read back as cards for the days and people asked for, on the service's clock.
// The viewer: rostered where the account says so (accounts.json), as it says who is a client.
ApptViewerDto ViewerOf(JsonNode a)
{
    bool admin = (bool?)a["isSuperAdmin"] == true, client = (string?)a["userType"] == "Client";
    return new ApptViewerDto
    {
        Name = (string)a["name"]!, UserId = (int)a["userId"]!, IsClient = client, IsRostered = (bool?)a["rostered"] == true, CanSeeTeams = admin, CanChange = admin,
        CanReview = admin, CanDelete = admin, CanAskAvailability = admin, CanSeeLeaveTypes = admin, CanOffSick = admin, CanShareRoster = !client,
        CanSeeTimesheets = admin, CanSeeStaffTargets = admin, CanSeePoolCars = admin, CanAssignCars = admin, CanChangeBehindFence = admin, IsLeader = admin,
    };
}
app.MapGet("/api/appointment-centre", (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var held = (JsonObject)(Shape("ApptCentreDto", store.TryGetValue("/api/appointment-centre", out var kept) ? kept : null) ?? new JsonObject());
    held["now"] = DateTime.Now;
    held["viewer"] = ToNode(ViewerOf(s.Account));
    if (store.TryGetValue("/api/teams", out var teams) && teams is JsonArray t)
        held["teams"] = new JsonArray([.. t.OfType<JsonObject>().Select(o => (JsonNode)new JsonObject { ["id"] = o["id"]?.DeepClone(), ["name"] = (string?)o["name"] ?? "" })]);
    if (store.TryGetValue("/api/appointment-centre/settings/types", out var types) && types is JsonArray k)
        held["kinds"] = new JsonArray([.. k.OfType<JsonObject>().Select(o => Shape("ApptKindDto", o))]);
    return Ok(held);
});
// A reference list: what was kept at its path, else named by its key with none of its values, so the list whose screen is
// its own (the shift types) opens it.
app.MapGet("/api/reference-catalog/{key}", (HttpRequest r, string key) => KeptOr(r, new Raldalio.Application.DTOs.Admin.ReferenceListDetailDto { List = new() { Key = key } }));
// The shift types' settings list the types added (kept as a list at their path, each as its set-up, as the kinds above read them).
app.MapGet("/api/appointment-centre/settings/types", (HttpRequest r) => SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(Shape("ApptTypeSettingsDto", new JsonObject { ["on"] = DateTime.Today, ["types"] = new JsonArray([.. (store.TryGetValue(r.Path.Value!, out var k) && k is JsonArray a ? a : []).Select(t => Shape("ApptTypeSetupDto", t))]) })));
ApptShiftCardDto CardOf(string key, ApptBookRequest b, bool canChange)
{
    var lead = b.Staff.FirstOrDefault();
    var worker = lead?.WorkerId is int w ? PersonOf(w) : null;
    var kept = outcomes.GetValueOrDefault((key, null));
    return CoveredOf(key, new ApptShiftCardDto
    {
        Key = key, ShiftId = int.Parse(key[1..]), WorkerId = lead?.WorkerId, WorkerName = worker is null ? null : NameOf(worker), KindId = b.KindId,
        Start = b.Start, End = b.End, ShiftStart = b.Start, ShiftEnd = b.End, State = StateOf(key), Role = lead?.Role, PlaceId = b.PlaceId,
        AwaitsReview = lead?.WorkerId is not null && AttendanceRules.AwaitsReview(StateOf(key), b.End, DateTime.Now),
        Outcome = kept?.Outcome, CancelledBy = kept?.CancelledBy, CancelledWhy = OutcomeRules.IsCancellation(kept?.Outcome) ? kept.Reason ?? OutcomeRules.Name(kept.Outcome) : null,
        PlaceAddress = b.PlaceAddress, Notes = b.Notes, InternalNotes = b.InternalNotes, Version = b.Version, ByPhone = b.ByPhone ?? false,
        CanEditTimes = canChange, CanManage = canChange, OpenReason = lead?.WorkerId is null ? OpenReason.NewVisit : null,
        Clients = [.. b.Clients.Select(c => new ApptVisitLineDto
        {
            ClientId = c.ClientId, ClientName = PersonOf(c.ClientId) is { } p ? NameOf(p) : "", ServiceLineId = c.ServiceLineId,
            Start = c.Start ?? b.Start, End = c.End ?? b.End, Outcome = outcomes.GetValueOrDefault((key, c.ClientId))?.Outcome,
        })],
    });
}
app.MapGet("/api/appointment-centre/roster", (HttpRequest r, DateTime from, DateTime to, int? scope, int? teamId, string? people, int? asClientId) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var viewer = ViewerOf(s.Account);
    var named = (people ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).Concat(asClientId is int c ? new[] { c } : Array.Empty<int>()).ToHashSet();
    // Mine: the viewer alone; these people: those named; a team or all managed: the organisation's staff.
    var lanes = People().Where(p => InOrganisation(p, s.TenantId)).Where(p => (ApptRosterScope?)scope switch
    {
        ApptRosterScope.Mine => IdOf(p) == viewer.UserId,
        ApptRosterScope.People => named.Contains(IdOf(p)),
        _ => !IsClient(p),
    }).ToList();
    var ids = lanes.Select(IdOf).ToHashSet();
    var cards = booked.Where(k => k.Value.Start < to.Date.AddDays(1) && k.Value.End > from.Date)
        .Where(k => (ApptRosterScope?)scope is not (ApptRosterScope.Mine or ApptRosterScope.People)
            || k.Value.Staff.Any(w => w.WorkerId is int id && ids.Contains(id)) || k.Value.Clients.Any(cl => ids.Contains(cl.ClientId)))
        .OrderBy(k => k.Value.Start).Select(k => CardOf(k.Key, k.Value, viewer.CanChange)).ToList();
    return Ok(ToNode(new ApptRosterDto
    {
        From = from.Date, To = to.Date, AsClientId = asClientId, Shifts = cards, Absences = [.. SickOf(ids, from.Date, to.Date.AddDays(1))],
        People = [.. lanes.Select(p => new ApptPersonDto
        {
            Id = IdOf(p), IsClient = IsClient(p), Position = (string?)RoleOf(p)?["roleName"], Name = NameOf(p),
            Initials = string.Concat(NameOf(p).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => w[0])),
        })],
    }));
});
// A booking's check: the same worker kept on another shift in the same time refuses it (not one cancelled: its outcome, kept on
// the booking, a cancellation); else it can be saved.
bool Cancelled(string key) => OutcomeRules.IsCancellation(outcomes.GetValueOrDefault((key, null))?.Outcome);
ApptBookCheckDto CheckOf(ApptBookRequest b)
{
    var clashes = b.Staff.Where(w => w.WorkerId is not null).SelectMany(w => booked
        .Where(k => k.Key != b.Key && k.Value.Start < b.End && b.Start < k.Value.End && k.Value.Staff.Any(o => o.WorkerId == w.WorkerId))
        .Where(k => !Cancelled(k.Key))
        .Select(k => new ApptCheckDto
        {
            Code = ApptCheckCode.Clash, Level = ApptCheckLevel.Refuse, PersonId = w.WorkerId, Date = k.Value.Start.Date,
            Text = $"{(PersonOf(w.WorkerId!.Value) is { } p ? NameOf(p) : "The worker")} already has a shift {k.Value.Start:HH:mm}-{k.Value.End:HH:mm} then.",
        })).ToList();
    var problem = b.End <= b.Start ? "The shift ends before it starts." : clashes.FirstOrDefault()?.Text;
    return new ApptBookCheckDto
    {
        Problem = problem!, CanSave = problem is null, Issues = clashes.Count + (b.End <= b.Start ? 1 : 0), Checks = clashes, Start = b.Start, End = b.End,
    };
}
app.MapPost("/api/appointment-centre/book/check", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptBookCheckRequest>(r);
    return Ok(ToNode(CheckOf(asked?.Booking ?? new())));
});
app.MapPost("/api/appointment-centre/book", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var b = await AskedAs<ApptBookRequest>(r);
    if (b.Key is { } key && booked.TryGetValue(key, out var was) && was.Version != b.Version)
        return Ok(ToNode(new ApptBookResultDto { Problem = "This shift was changed meanwhile; read it again." }));
    if (CheckOf(b).Problem is { } problem) return Ok(ToNode(new ApptBookResultDto { Problem = problem }));
    b.Key = b.Key is { } k && booked.ContainsKey(k) ? k : $"s{Interlocked.Increment(ref lastId)}";
    b.Version++;
    booked[b.Key] = b;
    return Ok(ToNode(new ApptBookResultDto { Keys = [b.Key], Shift = DetailOf(b.Key, b, ViewerOf(s.Account).CanChange) }));
});
// A shift opened: its card, from the booking kept under its key, and its acts (as the card's menu gets them).
ApptShiftDetailDto DetailOf(string key, ApptBookRequest b, bool canChange, int me = 0) => Reviewed(key, b, Attended(key, b, new() { Card = CardOf(key, b, canChange), CanChange = canChange, Actions = ActsOf(key, b, canChange) }, me), canChange);
app.MapGet("/api/appointment-centre/shift", (HttpRequest r, string key) =>
    SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : booked.TryGetValue(key, out var b) ? Ok(ToNode(DetailOf(key, b, ViewerOf(s.Account).CanChange, (int)s.Account["userId"]!))) : Fail(404, "That shift was not found."));
// A worker's own visit (a shift they are on, opened by them; a supervision has its own page): it needs a check-in, and
// its ask is worked out from the booking on the roster settings' defaults (none being held) and the stand-in's clock:
// check-in opens CheckInOpensMinutes before the start and is missed CheckInMissedMinutes after it, a late note is asked
// after ReviewLateInMinutes, check-out is open from the start to CheckOutOpenHours after the end, with a reason asked
// before the end less ReviewEarlyOutMinutes and after it plus ReviewLateOutMinutes, from the reasons the project's words
// name (AttendanceFlow.ReasonWords, AttendanceWindows.MissedInWords). Each tap sent (check in, check out, running late,
// cannot come, one taken back) is kept on the booking, once by its event id, and read by AttendanceRules.Summarise into
// the ask's status and times and the detail's attendance and taps. The worker's other acts on it are kept there too: a
// note (read back in its History), the km decided (No mileage or a figure of their own, no route distance being held;
// read back as its Mileage, at a new version), and an expense started: a draft of the organisation's Expense form (the
// design kept, else the one shipped), kept as the complaint's is below and listed on the visit.
(List<Raldalio.Core.Entities.Tenant.Roster.ApptAttendanceEvent> Taps, List<ApptHistoryRowDto> Notes, List<ApptKmDecideRequest> Km, List<int> Expenses) VisitOf(string key) =>
    visits.GetOrAdd(key, _ => ([], [], [], []));
bool Works(ApptBookRequest b, int me) => me > 0 && b.Staff.Any(w => w.WorkerId == me) && !IsSupervision(b);
DateTime? TapTime(Raldalio.Core.Entities.Tenant.Roster.ApptAttendanceEvent? e) => e is null ? null : AttendanceRules.Attendance.TimeOf(e);
List<ApptAttendanceEventDto> TapsOf(string key)
{
    var kept = VisitOf(key).Taps;
    var back = kept.Where(e => e.Kind == AttendanceKind.Withdraw).Select(e => JsonSerializer.Deserialize<ApptAttendanceAnswers>(e.Payload ?? "{}", json)?.Withdraws).ToHashSet();
    return [.. kept.Select(e => new ApptAttendanceEventDto
    {
        EventId = e.EventId, Key = key, Kind = e.Kind, Source = e.Source, DeviceAt = e.DeviceAt, ReceivedAt = e.ReceivedAt, NoFixReason = e.NoFixReason,
        Withdrawn = back.Contains(e.EventId), Answers = JsonSerializer.Deserialize<ApptAttendanceAnswers>(e.Payload ?? "null", json),
    })];
}
ApptAttendanceAskDto AskOf(string key, ApptBookRequest b)
{
    var (set, now, kept) = (RosterSettings.Defaults, DateTime.Now, VisitOf(key).Taps);
    var (a, notGoing) = (AttendanceRules.Summarise(kept, set), kept.Any(e => e.Kind == AttendanceKind.CannotCome));
    var (inAt, outAt, opens, missed, closes) = (TapTime(a.In), TapTime(a.Out), b.Start.AddMinutes(-set.CheckInOpensMinutes), b.Start.AddMinutes(set.CheckInMissedMinutes), b.End.AddHours(set.CheckOutOpenHours));
    return new()
    {
        Key = key, Start = b.Start, End = b.End, Now = now, NowUtc = now.ToUniversalTime(), KindId = b.KindId, NeedsCheckIn = true, InAt = inAt, OutAt = outAt, Events = TapsOf(key),
        Status = notGoing ? AttendanceStatus.NotGoingAhead : outAt is not null ? AttendanceStatus.CheckedOut : inAt is not null ? AttendanceStatus.CheckedIn
            : now < opens ? AttendanceStatus.NotYetOpen : AttendanceStatus.Open,
        CheckInOpensAt = opens, CheckInMissedAt = missed, CheckInOffered = !notGoing && inAt is null && now >= opens && now < missed,
        LateNoteAfter = b.Start.AddMinutes(set.ReviewLateInMinutes), CheckOutClosesAt = closes, NoCheckOutAt = b.End.AddMinutes(set.NoCheckOutMinutes),
        CheckOutOffered = !notGoing && inAt is not null && outAt is null && now >= b.Start && now <= closes,
        EarlyReasonBefore = b.End.AddMinutes(-set.ReviewEarlyOutMinutes), LateReasonAfter = b.End.AddMinutes(set.ReviewLateOutMinutes),
        EarlyReasons = ["Client Not Home", "Client Refused Support", "Client Ended Support", "Staff Member Unwell", "Staff Had To Leave"],
        LateReasons = ["Shift Extended", "Forgot"], MissedInReasons = ["Forgot To Check In", "Phone Not Working", "Arrived After Check-In Closed", "Other"],
    };
}
ApptShiftDetailDto Attended(string key, ApptBookRequest b, ApptShiftDetailDto d, int me)
{
    var (mine, v) = (Works(b, me), VisitOf(key));
    var (a, km) = (AttendanceRules.Summarise(v.Taps), v.Km.LastOrDefault());
    (d.NeedsCheckIn, d.Taps, d.History) = (mine, TapsOf(key), [.. v.Notes]);
    d.Attendance = a.Any ? new() { InAt = TapTime(a.In), OutAt = TapTime(a.Out), EarlyReason = a.EarlyReason!, Note = a.Note! } : null!;
    d.Mileage = km is null ? null! : new() { Method = km.Method, ManualKm = km.ManualKm, KmPaid = km.Method == KmMethod.Manual ? km.ManualKm ?? 0 : 0 };
    d.Expenses = new()
    {
        Key = key, CanCreate = mine, Rows = [.. v.Expenses.Select(id => HeldAs<FormRecordDto>($"/api/forms/{id}").Row)
            .Select(f => new ApptVisitExpenseDto { FormRecordId = f.Id, Reference = f.Reference, State = f.State.ToString(), Amount = f.ClaimTotal })],
    };
    if (!mine) return d;
    (d.Actions.AddNote, d.Actions.DecideKm) = (new(), new());
    d.KmOptions = new()
    {
        Key = key, Version = b.Version, Decided = km is not null, Method = km?.Method ?? KmMethod.Direct,
        Options = [new() { Method = KmMethod.Direct, Available = false, Why = "No route distance is held for this shift." }, new() { Method = KmMethod.NoMiles, Km = 0 },
            new() { Method = KmMethod.Manual, Km = km?.Method == KmMethod.Manual ? km.ManualKm : null }],
    };
    return d;
}
app.MapGet("/api/appointment-centre/attendance/ask", (HttpRequest r, string key) =>
    SessionOf(r) is not { } s ? Fail(401, "Signed out") : !booked.TryGetValue(key, out var b) ? Fail(404, "That shift was not found.")
    : Works(b, (int)s.Account["userId"]!) ? Ok(ToNode(AskOf(key, b))) : Fail(403, "This is not one of your shifts."));
app.MapPost("/api/appointment-centre/attendance", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var (asked, me, now) = (await AskedAs<ApptAttendanceRequest>(r), (int)s.Account["userId"]!, DateTime.Now);
    if (!booked.TryGetValue(asked.Key, out var b)) return Fail(404, "That shift was not found.");
    if (!Works(b, me)) return Fail(403, "This is not one of your shifts.");
    var kept = VisitOf(asked.Key).Taps;
    var repeated = kept.Any(e => e.EventId == asked.EventId);
    if (!repeated) lock (kept) kept.Add(new()
    {
        EventId = asked.EventId, ShiftId = int.Parse(asked.Key[1..]), WorkerId = me, Kind = asked.Kind, DeviceAt = asked.Payload?.LeftAt ?? asked.DeviceTime ?? now,
        ReceivedAt = now, Source = asked.FromComputer ? AttendanceSource.Computer : AttendanceSource.Phone, Lat = asked.Lat, Lng = asked.Lng, NoFixReason = asked.NoFixReason,
        Payload = asked.Payload is null ? null : JsonSerializer.Serialize(asked.Payload, json),
    });
    var ask = AskOf(asked.Key, b);
    return Ok(ToNode(new ApptAttendanceResultDto
    {
        Event = ask.Events.Last(e => e.EventId == asked.EventId), Repeated = repeated,
        Visit = new() { Key = asked.Key, Start = b.Start, End = b.End, Status = ask.Status, InAt = ask.InAt, OutAt = ask.OutAt },
    }));
});
app.MapPost("/api/appointment-centre/note", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptAddNoteRequest>(r);
    if (!booked.TryGetValue(asked.Key, out var b)) return Fail(404, "That shift was not found.");
    var notes = VisitOf(asked.Key).Notes;
    lock (notes) notes.Insert(0, new() { Id = Interlocked.Increment(ref lastId), At = DateTime.Now, Action = "Note", Area = ChangeArea.Roster, Summary = asked.Note ?? "", ShiftKey = asked.Key, By = (string)s.Account["name"]! });
    return Ok(ToNode(new ApptWriteResultDto { Shift = DetailOf(asked.Key, b, ViewerOf(s.Account).CanChange, (int)s.Account["userId"]!) }));
});
app.MapPost("/api/appointment-centre/km/decide", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptKmDecideRequest>(r);
    if (!booked.TryGetValue(asked.Key, out var b)) return Fail(404, "That shift was not found.");
    if (asked.Version != b.Version) return Ok(ToNode(new ApptWriteResultDto { Problem = Raldalio.Client.Appointments.DetailWrites.StaleLead + "." }));
    lock (VisitOf(asked.Key).Km) VisitOf(asked.Key).Km.Add(asked);
    b.Version++;
    return Ok(ToNode(new ApptWriteResultDto { Shift = DetailOf(asked.Key, b, ViewerOf(s.Account).CanChange, (int)s.Account["userId"]!) }));
});
app.MapPost("/api/appointment-centre/expenses/start", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptStartExpenseRequest>(r);
    if (!booked.TryGetValue(asked.Key, out var b)) return Fail(404, "That shift was not found.");
    var (id, now, me, by, form) = (Interlocked.Increment(ref lastId), DateTime.Now, (int)s.Account["userId"]!, (string)s.Account["name"]!, SystemForms.All.First(f => f.Key == SystemForms.Expense));
    var body = DesignOf(form.Key)?["published"]?.Deserialize<FormDefinitionBody>(json) ?? form.Body;
    var client = b.Clients.Select(c => PersonOf(c.ClientId)).FirstOrDefault();
    var row = new FormListRowDto
    {
        Id = id, Reference = $"{body.Settings.Prefix}-{id:D4}", TypeKey = form.Key, TypeName = form.Name, AuthorId = me, AuthorName = by, ClientId = client is null ? null : IdOf(client),
        ClientName = client is null ? null : NameOf(client), State = FormRecordState.Draft, ModifiedAt = now, IsMine = true,
    };
    var list = ListAt("/api/forms");
    lock (list) list.Add(ToNode(row));
    store[$"/api/forms/{id}"] = ToNode(new FormRecordDto { Row = row, Body = body, Timeline = [new(now, by, "started it from a shift", "", "")] });
    var ids = VisitOf(asked.Key).Expenses;
    lock (ids) ids.Add(id);
    return Ok(ToNode(new ApptStartExpenseResultDto { FormRecordId = id, Shift = DetailOf(asked.Key, b, ViewerOf(s.Account).CanChange, me) }));
});
// A shift's draft: the booking kept under its key (a copy books anew).
app.MapGet("/api/appointment-centre/book/draft", (HttpRequest r, string key, bool? copy) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    if (!booked.TryGetValue(key, out var b)) return Fail(404, "That shift was not found.");
    var draft = JsonSerializer.Deserialize<ApptBookRequest>(JsonSerializer.SerializeToNode(b, json), json)!;
    if (copy == true) (draft.Key, draft.Version) = (null, 0);
    return Ok(ToNode(new ApptBookDraftDto { Booking = draft, MayRepeat = true }));
});
// A booked shift's acts, at the booking's version: those a planned shift offers a viewer who can change the roster
// (Off sick where a worker is on it; Cancel until the shift's outcome is recorded, and Restore, ClearOutcome, once it or
// a client's is), none for one who cannot; the menu asks for one key, the roster for many.
ApptActsDto ActsOf(string key, ApptBookRequest b, bool canChange)
{
    ApptActDto? Act(bool offered) => offered ? new() : null;
    return new ApptActsDto
    {
        Key = key, Version = b.Version, Edit = Act(canChange), Copy = Act(canChange), ChangeWorker = Act(canChange), Cancel = Act(canChange && !outcomes.ContainsKey((key, null))),
        ClearOutcome = Act(canChange && outcomes.Keys.Any(k => k.Key == key)),
        ChangePlace = Act(canChange), Extend = Act(canChange), Group = Act(canChange), OffSick = Act(canChange && b.Staff.FirstOrDefault()?.WorkerId is not null),
    };
}
app.MapGet("/api/appointment-centre/acts", (HttpRequest r, string key) =>
    SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : booked.TryGetValue(key, out var b) ? Ok(ToNode(ActsOf(key, b, ViewerOf(s.Account).CanChange))) : Fail(404, "That shift was not found."));
app.MapPost("/api/appointment-centre/acts/many", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var (asked, canChange) = (await AskedAs<ApptActsManyRequest>(r), ViewerOf(s.Account).CanChange);
    return Ok(ToNode(booked.Where(k => asked.Keys.Contains(k.Key)).ToDictionary(k => k.Key, k => ActsOf(k.Key, k.Value, canChange))));
});
// Off sick: the worker asked for by name, the whole days asked (From and MoreDays more) in words on the roster's clock
// (OffSickRules), and the worker's booked shifts that fall in them and are worked (none whose outcome kept is a
// cancellation, as the booking's check reads it: Cancelled), each (in the Preview) opened for cover in
// LeaveRequestRules' words, with their hours, or OffSickRules' words for none; recorded, the days are kept as the
// worker's (sickKept, read through SickOf by Cover's people and as the worker's leave in their availability, roster,
// timesheets and timeline) and the worker comes off each of those shifts (its seat's WorkerId null, as a booking with
// the seat open holds it), which stay booked at a new version.
IEnumerable<ApptAbsenceDto> SickOf(IEnumerable<int> people, DateTime from, DateTime to) => sickKept
    .Where(k => people.Contains(k.WorkerId) && k.Start < to && k.End > from).OrderBy(k => k.Start).Select(k => new ApptAbsenceDto
    {
        Key = $"sick{k.WorkerId}:{k.Start:yyyyMMddHHmm}", PersonId = k.WorkerId, Kind = AbsenceKind.Leave, Zone = AbsenceZone.Leave, Start = k.Start, End = k.End,
        Label = LeaveRequestRules.NameOf(Raldalio.Core.Payroll.LeaveBalanceType.SICK),
    });
async Task<IResult> OffSick(HttpRequest r, bool record)
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptOffSickRequest>(r);
    var (start, end) = OffSickRules.Days(asked.From, asked.MoreDays, DateTime.Today);
    var theirs = booked.Where(k => k.Value.Start <= end && k.Value.End > start && k.Value.Staff.Any(w => w.WorkerId == asked.WorkerId)
        && !Cancelled(k.Key)).OrderBy(k => k.Value.Start).ToList();
    var (name, own) = (PersonOf(asked.WorkerId) is { } p ? NameOf(p) : "", asked.WorkerId == (int)s.Account["userId"]!);
    var preview = new Raldalio.Application.DTOs.Leave.LeavePreviewDto
    {
        WorkerId = asked.WorkerId, WorkerName = name, Mine = own, Start = start, End = end, OpensCover = true, Empty = theirs.Count == 0 ? OffSickRules.NothingWords : null,
        Shifts = [.. theirs.Select(k => new Raldalio.Application.DTOs.Leave.LeavePreviewShiftDto
        {
            Key = k.Key, Start = k.Value.Start, End = k.Value.End, ShiftStart = k.Value.Start, ShiftEnd = k.Value.End, Hours = (k.Value.End - k.Value.Start).TotalHours,
            How = LeaveFormRules.ShiftTake.OpenSeat, Words = LeaveRequestRules.TakeWords(LeaveFormRules.ShiftTake.OpenSeat), When = LeaveRequestRules.Span(k.Value.Start, k.Value.End),
        })],
    };
    preview.Hours = preview.Shifts.Sum(x => x.Hours);
    if (record)
    {
        sickKept.Add((asked.WorkerId, start, end));
        foreach (var b in theirs.Select(k => k.Value))
        {
            foreach (var w in b.Staff.Where(w => w.WorkerId == asked.WorkerId)) w.WorkerId = null;
            b.Version++;
        }
    }
    return Ok(ToNode(new ApptOffSickDto
    {
        Name = name, Days = OffSickRules.DaysWords(start, end, DateTime.Today), Own = own, Opened = theirs.Count, Preview = preview,
    }));
}
app.MapPost("/api/appointment-centre/off-sick/preview", (HttpRequest r) => OffSick(r, false));
app.MapPost("/api/appointment-centre/off-sick", (HttpRequest r) => OffSick(r, true));
// A shift's outcome (a client or the organisation cancelled): the preview reads the booking against the outcome asked,
// the notice from its start on the default cancellation terms (CancellationTerms, OutcomeRules.Suggested), and what the
// outcome pays its worker and claims for its clients (the one asked for, else all) in OutcomeRules' words; recorded, it
// is kept on the booking (the shift's, or the client's asked for), which its card reads, at a new version; cleared, it
// comes off. A version other than the booking's is refused as a change made meanwhile.
async Task<IResult> Outcome(HttpRequest r, bool preview, bool record)
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptSetOutcomeRequest>(r);
    if (!booked.TryGetValue(asked.Key, out var b)) return Fail(404, "That shift was not found.");
    var stale = asked.Version != b.Version ? Raldalio.Client.Appointments.DetailWrites.StaleLead + "." : null;
    if (preview)
    {
        var (minutes, worker) = ((int)(b.End - b.Start).TotalMinutes, b.Staff.FirstOrDefault()?.WorkerId is int w && PersonOf(w) is { } p ? NameOf(p) : null);
        var lines = b.Clients.Select(c => new ApptOutcomeLineDto
        {
            ClientId = c.ClientId, Name = PersonOf(c.ClientId) is { } cp ? NameOf(cp) : "", Start = c.Start ?? b.Start, End = c.End ?? b.End,
            Outcome = asked.ClientId is null || asked.ClientId == c.ClientId ? asked.Outcome : outcomes.GetValueOrDefault((asked.Key, c.ClientId))?.Outcome,
        }).ToList();
        var charged = lines.Where(l => asked.ClientId is null || l.ClientId == asked.ClientId).Select(l => l.Name).ToList();
        return Ok(ToNode(new ApptOutcomePreviewDto
        {
            Problem = stale, Suggested = OutcomeRules.Suggested(b.Start, asked.ToldAt ?? DateTime.Now, CancellationTerms.Defaults),
            NoticeHours = CancellationTerms.Defaults.NoticeHours, NoticeBy = NoticeRules.By(b.Start, CancellationTerms.Defaults), Start = b.Start, End = b.End,
            Pay = OutcomeRules.PayWords(worker, ShiftRules.OutcomePays(asked.Outcome), minutes), Clients = lines,
            Charge = charged.Count > 0 ? OutcomeRules.ChargeWords(OutcomeRules.List(charged), OutcomeRules.Charges(asked.Outcome, asked.CancelledBy), minutes) : null,
        }));
    }
    if (stale is not null) return Ok(ToNode(new ApptWriteResultDto { Problem = stale }));
    if (record) outcomes[(asked.Key, asked.ClientId)] = asked;
    else outcomes.TryRemove((asked.Key, asked.ClientId), out _);
    b.Version++;
    return Ok(ToNode(new ApptWriteResultDto { Shift = DetailOf(asked.Key, b, ViewerOf(s.Account).CanChange) }));
}
app.MapPost("/api/appointment-centre/outcome/preview", (HttpRequest r) => Outcome(r, true, false));
app.MapPost("/api/appointment-centre/outcome", (HttpRequest r) => Outcome(r, false, true));
app.MapPost("/api/appointment-centre/outcome/clear", (HttpRequest r) => Outcome(r, false, false));
// A staff member who cannot come (the cancel form's third choice): the shift's worker comes off it (its seat's WorkerId
// null, as Off sick leaves it), and the shift stays booked, open for cover, at a new version.
app.MapPost("/api/appointment-centre/book/cannot-come", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptCannotComeRequest>(r);
    if (!booked.TryGetValue(asked.Key, out var b)) return Fail(404, "That shift was not found.");
    if (asked.Version != b.Version) return Ok(ToNode(new ApptBookResultDto { Problem = Raldalio.Client.Appointments.DetailWrites.StaleLead + "." }));
    if (b.Staff.FirstOrDefault() is { } lead) lead.WorkerId = null;
    b.Version++;
    return Ok(ToNode(new ApptBookResultDto { Keys = [asked.Key], Shift = DetailOf(asked.Key, b, ViewerOf(s.Account).CanChange) }));
});
// Extend…, checked: the booking as booked (its worker, its clients, its times and version) on the service's clock, with why it
// cannot be extended now (ExtendRules.WindowWhy; an open shift has nobody to extend it for), else ExtendRules' quick picks; a
// finish asked is checked against the booked one (ExtendRules.EndProblem). Extended, a finish the check lets stand, asked at
// the booking's version (another is refused as a change made meanwhile), is the booking's new end, and its clients' who
// ended with it, at a new version, answered as the check reads the booking now.
async Task<IResult> Extend(HttpRequest r, bool write)
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptExtendRequest>(r);
    if (!booked.TryGetValue(asked.Key, out var b)) return Fail(404, "That shift was not found.");
    var (now, shift) = (DateTime.Now, DetailOf(asked.Key, b, ViewerOf(s.Account).CanChange));
    var problem = ExtendRules.WindowWhy(b.Start, b.End, now) ?? (shift.Card.WorkerId is null ? ExtendRules.NeedsWorkerWords : null);
    if (write && (asked.Version != b.Version ? Raldalio.Client.Appointments.DetailWrites.StaleLead + "." : problem ?? ExtendRules.EndProblem(asked.End ?? b.End, b.End, now)) is { } refused)
        return Ok(ToNode(new ApptExtendDto { Problem = refused, Key = asked.Key, Start = b.Start, End = b.End, Version = b.Version, Now = now, Shift = shift }));
    if (write)
    {
        foreach (var c in b.Clients.Where(c => c.End == b.End)) c.End = asked.End;
        b.End = asked.End!.Value;
        b.Version++;
        (asked.End, shift) = (null, DetailOf(asked.Key, b, ViewerOf(s.Account).CanChange));
    }
    return Ok(ToNode(new ApptExtendDto
    {
        Problem = asked.End is { } end ? problem ?? ExtendRules.EndProblem(end, b.End, now) : problem, Key = asked.Key, WorkerName = shift.Card.WorkerName ?? "",
        Who = OutcomeRules.List([.. shift.Card.Clients.Select(c => c.ClientName)]), Start = b.Start, End = b.End, Version = b.Version, Now = now,
        Shift = shift,
        Picks = problem is null ? [.. ExtendRules.QuickPicks(now, b.End).Select(p => new ApptExtendPickDto { Label = p.Words, End = p.At })] : [],
    }));
}
app.MapPost("/api/appointment-centre/extend/check", (HttpRequest r) => Extend(r, false));
app.MapPost("/api/appointment-centre/extend", (HttpRequest r) => Extend(r, true));
// Who can be booked, and where: the organisation's staff and clients held, and its offices (kept on Visitors).
app.MapGet("/api/appointment-centre/book/choices", (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var held = People().Where(p => InOrganisation(p, s.TenantId)).ToList();
    return Ok(ToNode(new ApptBookChoicesDto
    {
        Staff = [.. held.Where(p => !IsClient(p)).Select(p => new ApptStaffChoiceDto
            { Id = IdOf(p), Name = NameOf(p), Position = (string?)RoleOf(p)?["roleName"], IsMe = IdOf(p) == (int)s.Account["userId"]!,
                // each offered to a supervision's rows (Walk); who can run one: an administrator, or one whose position holds the permission
                Placement = ApptPlacement.Walk,
                CanSupervise = (bool?)p["isSuperAdmin"] == true || RoleOf(p)?["permissionKeys"] is JsonArray keys && keys.Any(k => (string?)k == Permissions.AppointmentCentre.SupervisionRun) })],
        Clients = [.. held.Where(IsClient).Select(p => new ApptClientChoiceDto { Id = IdOf(p), Name = NameOf(p) })],
        Offices = [.. OfficesHeld().Select(o => new ApptPlaceChoiceDto { Id = (int)o["id"]!, Name = (string?)o["name"] ?? "", Address = (string?)o["address"], Kind = ApptPlaceKind.Office })],
    }));
});

// Cover: the shifts booked (above) from today over the days asked that have nobody on them (each seat's worker empty, as
// a shift booked open or one its worker was taken off holds it), as the roster reads them.
app.MapGet("/api/appointment-centre/cover/seats", (HttpRequest r, int days) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var (from, canChange) = (DateTime.Today, ViewerOf(s.Account).CanChange);
    return Ok(ToNode(new ApptCoverSeatsDto
    {
        From = from, To = from.AddDays(days - 1),
        Seats = [.. booked.Where(k => k.Value.Start < from.AddDays(days) && k.Value.End > from && k.Value.Staff.All(w => w.WorkerId is null))
            .OrderBy(k => k.Value.Start).Select(k => CardOf(k.Key, k.Value, canChange))],
    }));
});

// Cover's people: who could take an open seat, the organisation's staff with no shift booked over its time (the
// booking's check, CheckOf) nor off sick then (SickOf, above; CoverRules' words for leave), and those not free, with
// the clash or the shift they declined; the offers and answers kept for it, a worker's latest on each seat; managed by
// a viewer who can change the roster, the offers out at once as CoverRules' window for its start allows. A worker's own
// side (Available shifts): the open seats offered to them with the offer live, and the open seats from today they are
// free for, each askable as OpenShiftRules says. An offer, an answer recorded, an ask, a no or one withdrawn is kept as
// the worker's state on the seat; the seat given, or the worker's yes, puts them on its open seat (as Off sick takes
// one off) at a new version, so it leaves Cover for the roster.
string? ClashOf(string key, ApptBookRequest b, int worker) =>
    CheckOf(new ApptBookRequest { Key = key, Start = b.Start, End = b.End, Staff = [new() { WorkerId = worker }] }).Checks.FirstOrDefault()?.Text
    ?? (SickOf([worker], b.Start, b.End).Any() ? CoverRules.Words(CoverRules.NotFree.OnLeave) : null);
List<ApptOfferDto> OffersOf(string key) => [.. coverOffers.Where(o => o.Key.Key == key).Select(o => o.Value).OrderBy(o => o.At)];
// An open seat's card (CardOf, as the Cover list and the roster read it) carries what is kept for it: who asked and how many,
// the live offers' names with the soonest end, and the offers made.
ApptShiftCardDto CoveredOf(string key, ApptShiftCardDto card)
{
    var (offers, now) = (card.WorkerId is null ? OffersOf(key) : [], DateTime.Now);
    var live = offers.Where(o => Raldalio.Client.Appointments.CoverBoard.OfferLive(o, now)).OrderBy(o => o.ExpiresAt ?? DateTime.MaxValue).ToList();
    (card.AskedBy, card.InterestCount) = (offers.FirstOrDefault(o => o.State == CoverInterestState.Interested)?.Name, offers.Count(o => o.State == CoverInterestState.Interested));
    (card.OfferedTo, card.OfferEndsAt) = (live.Count > 0 ? Raldalio.Client.Appointments.CoverBoard.LiveNames(live) : null, live.FirstOrDefault()?.ExpiresAt);
    card.OffersMade = offers.Count(o => o.State is CoverInterestState.Offered or CoverInterestState.NoResponse or CoverInterestState.Withdrawn);
    return card;
}
CoverRules.OfferWindow WindowFor(ApptBookRequest b) => CoverRules.WindowOf(b.Start - DateTime.Now, RosterSettings.Defaults);
void KeepOffer(string key, ApptBookRequest b, int worker, CoverInterestState state, JsonNode by) => coverOffers[(key, worker)] = new()
{
    WorkerId = worker, Name = PersonOf(worker) is { } p ? NameOf(p) : "", State = state, At = DateTime.Now, By = (string?)by["name"],
    ExpiresAt = state == CoverInterestState.Offered ? DateTime.Now + WindowFor(b).Wait : null,
};
ApptWriteResultDto Give(string key, int worker, int? version, JsonNode a)
{
    if (!booked.TryGetValue(key, out var b) || b.Staff.FirstOrDefault(w => w.WorkerId is null) is not { } seat)
        return new() { Problem = OpenShiftRules.Words(OpenShiftRules.Refusal.NotOpen, RosterSettings.Defaults) };
    if (version is int v && v != b.Version) return new() { Problem = Raldalio.Client.Appointments.DetailWrites.StaleLead + "." };
    if (ClashOf(key, b, worker) is { } clash) return new() { Problem = clash };
    seat.WorkerId = worker;
    b.Version++;
    KeepOffer(key, b, worker, CoverInterestState.Filled, a);
    return new() { Shift = DetailOf(key, b, ViewerOf(a).CanChange) };
}
app.MapGet("/api/appointment-centre/cover/candidates", (HttpRequest r, string key) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (!booked.TryGetValue(key, out var b)) return Fail(404, "That shift was not found.");
    var (offers, now, window) = (OffersOf(key), DateTime.Now, WindowFor(b));
    var staff = StaffOf(s.TenantId).Select(p => (Id: IdOf(p), Name: NameOf(p), Offer: offers.FirstOrDefault(o => o.WorkerId == IdOf(p)))).Select(p => (p.Id, p.Name, p.Offer,
        Why: ClashOf(key, b, p.Id) ?? (p.Offer?.State == CoverInterestState.Declined ? CoverRules.Words(CoverRules.NotFree.Declined) : null))).ToList();
    return Ok(ToNode(new ApptCoverCandidatesDto
    {
        Key = key, CanManage = ViewerOf(s.Account).CanChange, Offers = offers,
        OfferAtOnce = window.AtOnce, OfferRoom = Math.Max(0, window.AtOnce - offers.Count(o => Raldalio.Client.Appointments.CoverBoard.OfferLive(o, now))),
        Candidates = [.. CoverRules.Rank(staff.Where(p => p.Why is null).Select(p => new ApptCandidateDto
        {
            WorkerId = p.Id, Name = p.Name, Asked = p.Offer?.State == CoverInterestState.Interested,
            OfferEndsAt = p.Offer is { } o && Raldalio.Client.Appointments.CoverBoard.OfferLive(o, now) ? o.ExpiresAt : null,
        }), c => c.Asked, _ => CoverRules.Tier.New, c => c.WeekHours, c => c.Name)],
        NotFree = [.. staff.Where(p => p.Why is not null).Select(p => new ApptNotFreeDto { WorkerId = p.Id, Name = p.Name, Reason = p.Why! })],
    }));
});
foreach (var act in new[] { "offer", "withdraw", "interest" })
    app.MapPost($"/api/appointment-centre/cover/{act}", async (HttpRequest r) =>
    {
        if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
        var body = await BodyOf(r) ?? new JsonObject();
        var asked = body.Deserialize<ApptRecordInterestRequest>(json)!;   // the key and the worker (an offer's: each of WorkerIds)
        if (!booked.TryGetValue(asked.Key, out var b)) return Fail(404, "That shift was not found.");
        foreach (var w in act == "offer" ? body.Deserialize<ApptOfferRequest>(json)!.WorkerIds : [asked.WorkerId])
            KeepOffer(asked.Key, b, w, act == "offer" ? CoverInterestState.Offered : act == "withdraw" ? CoverInterestState.Withdrawn : asked.Answer, s.Account);
        return Ok(ToNode(new ApptOffersResultDto { Key = asked.Key, Offers = OffersOf(asked.Key) }));
    });
app.MapPost("/api/appointment-centre/cover/give", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptGiveRequest>(r);
    return Ok(ToNode(Give(asked.Key, asked.WorkerId, asked.Version, s.Account)));
});
ApptMyCoverDto MineOf(JsonNode a)
{
    var (me, now) = ((int)a["userId"]!, DateTime.Now);
    var open = booked.Where(k => k.Value.End > DateTime.Today && k.Value.Staff.All(w => w.WorkerId is null)).OrderBy(k => k.Value.Start).ToList();
    ApptOpenShiftDto Row(KeyValuePair<string, ApptBookRequest> k)
    {
        var (b, o) = (k.Value, coverOffers.GetValueOrDefault((k.Key, me)));
        var (live, state) = (o is not null && Raldalio.Client.Appointments.CoverBoard.OfferLive(o, now), o?.State);
        if (state == CoverInterestState.Offered && !live) state = CoverInterestState.Lapsed;
        return new()
        {
            Key = k.Key, Start = b.Start, End = b.End, Hours = (b.End - b.Start).TotalHours, Asked = state == CoverInterestState.Interested, CanWithdraw = state == CoverInterestState.Interested,
            Kind = (string?)(store.GetValueOrDefault("/api/appointment-centre/settings/types") as JsonArray ?? []).FirstOrDefault(t => (int?)t?["id"] == b.KindId)?["name"],
            CanAsk = OpenShiftRules.HandOf(state, null) == OpenShiftRules.Hand.CanAsk && OpenShiftRules.RefusalOf(true, b.Start, now, RosterSettings.Defaults, null, null, null, state) is null,
            OfferExpiresAt = live ? o!.ExpiresAt : null, OfferLeft = live && o!.ExpiresAt is { } ends ? CoverRules.WaitWords(ends - now) : null,
        };
    }
    return new()
    {
        Now = now, Offers = [.. open.Where(k => coverOffers.GetValueOrDefault((k.Key, me)) is { } o && Raldalio.Client.Appointments.CoverBoard.OfferLive(o, now)).Select(Row)],
        Open = [.. open.Where(k => k.Value.Start >= DateTime.Today && ClashOf(k.Key, k.Value, me) is null).Select(Row)],
    };
}
app.MapGet("/api/appointment-centre/cover/mine", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out") : Ok(ToNode(MineOf(s.Account))));
foreach (var act in new[] { "ask", "withdraw", "answer" })
    app.MapPost($"/api/appointment-centre/cover/mine/{act}", async (HttpRequest r) =>
    {
        if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
        var asked = await AskedAs<ApptMyCoverAnswerRequest>(r);   // an ask's Key and Note alike
        var (me, state) = ((int)s.Account["userId"]!, act == "ask" ? CoverInterestState.Interested : act == "withdraw" ? CoverInterestState.Withdrawn
            : asked.Yes ? CoverInterestState.Filled : CoverInterestState.Declined);
        var was = coverOffers.GetValueOrDefault((asked.Key, me))?.State;
        var problem = !booked.TryGetValue(asked.Key, out var b) ? OpenShiftRules.Words(OpenShiftRules.Refusal.NotOpen, RosterSettings.Defaults)
            : state == CoverInterestState.Filled ? Give(asked.Key, me, null, s.Account).Problem : null;
        if (problem is null) KeepOffer(asked.Key, b!, me, state, s.Account);
        return Ok(ToNode(new ApptMyCoverResultDto { Key = asked.Key, Problem = problem, Repeated = was == state, Cover = MineOf(s.Account) }));
    });

// A supervision: a shift booked (above) of a kind set up in the Supervision category, its Staff seats the staff supervised
// and the others its supervisors, the first of them leading (as the booking slide reads it). Its page is worked out for the
// viewer from the booking, with the staff member's clients on the shifts booked before it (those of its last 2 weeks worked
// with lately), by SupervisionRules on the roster settings' defaults (none being held), at the stage its own writes moved
// it to: I'm here (by the staff member), start and finish (by the lead), each where the rules allow it. Any other key does
// not open.
var supervisions = new ConcurrentDictionary<string, (SupervisionRules.Facts Facts, int? TappedBy, string? StartedBy, string? FinishedBy)>();
var supervisionNotes = new ConcurrentDictionary<string, List<Raldalio.Core.Entities.Tenant.Roster.ApptSupervisionNote>>();   // its notes (below), by key
bool IsSupervision(ApptBookRequest b) => (store.TryGetValue("/api/appointment-centre/settings/types", out var k) && k is JsonArray kinds ? kinds : [])
    .Any(t => (int?)t?["id"] == b.KindId && t!["category"]?.Deserialize<WorkCategory>(json) == WorkCategory.Supervision);
ApptSupervisionWhoDto WhoOf(int? id) => id is int i && PersonOf(i) is { } p
    ? new() { Id = i, Name = NameOf(p), First = NameOf(p).Split(' ')[0], Position = (string?)RoleOf(p)?["roleName"] } : new();
ApptSupervisionAnswerDto SupervisionOf(string key, JsonNode account, int staff = 0)
{
    if (!booked.TryGetValue(key, out var b) || !IsSupervision(b)) return new() { Problem = "That supervision did not open." };
    var (set, now, me, held) = (RosterSettings.Defaults, DateTime.Now, (int)account["userId"]!, supervisions.GetValueOrDefault(key));
    var f = (held.Facts ?? new(b.Start, b.End, null, 0, null, false, false)) with { Start = b.Start, BookedEnd = b.End };
    var (stage, seats, lead) = (SupervisionRules.Stage(f, set, now), b.Staff.Where(w => w.Role == BookingRole.Staff).ToList(), b.Staff.FirstOrDefault(w => w.Role != BookingRole.Staff));
    bool isStaff = seats.Any(w => w.WorkerId == me), isManager = b.Staff.Any(w => w.Role != BookingRole.Staff && w.WorkerId == me), isLead = lead?.WorkerId == me;
    var (one, notOffered) = (WhoOf((seats.FirstOrDefault(w => w.WorkerId == (staff > 0 ? staff : me)) ?? seats.FirstOrDefault())?.WorkerId),
        b.ByPhone == true && set.SupervisionByPhone == SupervisionByPhone.NotOffered);
    ApptSupervisionSeatDto Seat(ApptBookStaffDto w)
    {
        var (who, tap) = (WhoOf(w.WorkerId), w.Role == BookingRole.Staff && held.TappedBy == w.WorkerId ? f.ArrivedAt : null);
        return new()
        {
            Id = who.Id, Name = who.Name, First = who.First, Position = who.Position, Lead = w == lead, CardKey = key, TappedAt = tap,
            PaidFrom = tap is { } t ? SupervisionRules.PaidFrom(f, t) : null, Late = tap is { } l && SupervisionRules.Late(f, l),
            Quarters = tap is { } q ? SupervisionRules.PaidQuarters(f, q) : 0,
        };
    }
    return new()
    {
        Page = new()
        {
            Key = key, StaffCardKey = key, ManagerCardKey = key, Version = b.Version, Group = b.Staff.Count > 2,
            IsStaff = isStaff, IsManager = isManager, IsLead = isLead, IsViewer = !isStaff && !isManager && ViewerOf(account).IsLeader,
            Start = f.Start, BookedEnd = f.BookedEnd, End = SupervisionRules.End(f), ByPhone = b.ByPhone ?? false, ByPhoneNotOffered = notOffered,
            PlaceName = OfficesHeld().FirstOrDefault(x => (int?)x["id"] == b.PlaceId)?["name"]?.ToString() ?? b.PlaceAddress,
            Stage = stage, ArrivedAt = f.ArrivedAt, StartedAt = f.StartedAt, StartedByName = held.StartedBy, FinishedAt = f.FinishedAt, FinishedByName = held.FinishedBy,
            ClosesAt = SupervisionRules.ClosesAt(f, set), TapOpensAt = SupervisionRules.TapOpensAt(f, set), NotesUntil = SupervisionRules.NotesUntil(f, set),
            NotesUntilRule = set.SupervisionNotesUntil, CloseMinutes = set.SupervisionCloseMinutes, ExtendedMinutes = f.ExtendedMinutes,
            KeepGoingMinutes = set.SupervisionKeepGoingMinutes, KeepGoingMaxMinutes = set.SupervisionKeepGoingMaxMinutes,
            Quarters = SupervisionRules.Quarters(f.Start, SupervisionRules.End(f)), Live = SupervisionRules.Live(stage),
            CanTap = isStaff && !notOffered && SupervisionRules.CanTap(f, set, now), CanStart = isLead && SupervisionRules.CanStart(f, set, now),
            CanKeepGoing = isLead && SupervisionRules.CanKeepGoing(f, set, now), CanCompose = isManager && SupervisionRules.CanWrite(stage),
            CanClaim = isLead && SupervisionRules.CanWrite(stage), CanFinish = isLead && SupervisionRules.CanWrite(stage),
            Staff = one, Manager = WhoOf(lead?.WorkerId),
            StaffSeats = [.. seats.Select(Seat)], SupervisorSeats = [.. b.Staff.Where(w => w.Role != BookingRole.Staff).Select(Seat)],
            Notes = NotesOn(key, f, account, isStaff && !isManager, one.Id),
            People = [new() { Id = one.Id, Name = one.Name, First = one.First, IsStaff = true, StaffId = one.Id },
                .. booked.Values.Where(x => x.Start < f.Start && x.Staff.Any(w => w.WorkerId == one.Id)).SelectMany(x => x.Clients.Select(c => (c.ClientId, Shift: x)))
                    .GroupBy(c => c.ClientId, c => c.Shift).Select(g => (Who: WhoOf(g.Key), Two: g.Where(x => x.Start >= f.Start.AddDays(-14)).ToList()))
                    .Select(c => new ApptSupervisionRowDto
                    {
                        Id = c.Who.Id, Name = c.Who.Name, First = c.Who.First, StaffId = one.Id, Recent = c.Two.Count > 0, Shifts = c.Two.Count,
                        Hours = (decimal)c.Two.Sum(x => (x.End - x.Start).TotalHours), LastShift = c.Two.Max(x => (DateTime?)x.Start),
                    })],
        },
    };
}
app.MapGet("/api/appointment-centre/supervision", (HttpRequest r, string key, int? staff) =>
    SessionOf(r) is not { } s ? Fail(401, "Signed out") : Ok(ToNode(SupervisionOf(key, s.Account, staff ?? 0))));
foreach (var (act, refused) in new[] { ("here", "I'm here was not sent"), ("start", "The supervision was not started"), ("finish", "The supervision was not finished") })
    app.MapPost($"/api/appointment-centre/supervision/{act}", async (HttpRequest r) =>
    {
        if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
        var key = (string?)(await BodyOf(r))?["key"] ?? "";
        var page = SupervisionOf(key, s.Account).Page;
        if (page is null || !(act == "here" ? page.CanTap : act == "start" ? page.CanStart : page.CanFinish))
            return Ok(ToNode(new ApptSupervisionResultDto { Problem = refused, Page = page! }));
        var (held, now, name) = (supervisions.GetValueOrDefault(key), DateTime.Now, (string)s.Account["name"]!);
        var f = held.Facts ?? new(page.Start, page.BookedEnd, null, 0, null, false, false);
        supervisions[key] = act == "here" ? (f with { ArrivedAt = now }, (int)s.Account["userId"]!, held.StartedBy, held.FinishedBy)
            : act == "start" ? (f with { StartedAt = now }, held.TappedBy, name, held.FinishedBy)
            : (f with { FinishedAt = now }, held.TappedBy, held.StartedBy, name);
        return Ok(ToNode(new ApptSupervisionResultDto { Page = SupervisionOf(key, s.Account).Page! }));
    });

// A supervision's notes: each kept on its supervision (ApptSupervisionNote), the writer's, dated now, and read on its page:
// those on the staff member it is open on (a group's notes name theirs), for that staff member those not read by managers
// only; a draft until the supervision is finished, kept with it only unless filed on the client's or staff member's notes,
// read by whom it names (else SupervisionRules.DefaultReadBy). A manager adds one where the page lets them compose; its
// author or an administrator (NoteTierRules) changes or deletes it while SupervisionRules.CanChangeNotes. A change keeps
// the quote and staff member it does not carry (SupervisionView.RequestOf); a note deleted is kept marked so.
List<ApptSupervisionNoteDto> NotesOn(string key, SupervisionRules.Facts f, JsonNode account, bool staffOnly, int staff)
{
    var (me, admin, open) = ((int)account["userId"]!, (bool?)account["isSuperAdmin"] == true, SupervisionRules.CanChangeNotes(f, RosterSettings.Defaults, DateTime.Now));
    var notes = supervisionNotes.GetValueOrDefault(key) ?? [];
    lock (notes)
        return [.. notes.Where(n => !n.IsDeleted && (n.StaffId is null || n.StaffId == staff) && !(staffOnly && n.ReadBy == SupervisionReadBy.Managers)).Select(n =>
        {
            var read = ToNode(n)!.Deserialize<ApptSupervisionNoteDto>(json)!;
            (read.AboutName, read.WrittenAt, read.SentAt, read.ActionByName) = (n.About == SupervisionAbout.General ? "The supervision" : WhoOf(n.AboutId).Name,
                n.CreatedAt, f.FinishedAt, n.ActionBy is { } by ? WhoOf(by).Name : null);
            read.CanChange = open && NoteTierRules.CanChange(n.CreatedBy == me, admin);
            return read;
        })];
}
Raldalio.Core.Entities.Tenant.Roster.ApptSupervisionNote Noted(Raldalio.Core.Entities.Tenant.Roster.ApptSupervisionNote n, ApptSupervisionNoteRequest a)
{
    (n.About, n.AboutId, n.StaffId, n.Title, n.Body, n.NoteTierId, n.NoteCategoryId) = (a.About, a.AboutId, a.StaffId ?? n.StaffId, a.Title, a.Body.Trim(), a.NoteTierId, a.NoteCategoryId);
    (n.ReadBy, n.SaveAs) = (a.ReadBy ?? SupervisionRules.DefaultReadBy(a.About), a.About == SupervisionAbout.General || a.SupervisionOnly == true ? SupervisionSaveAs.SupervisionOnly
        : a.SupervisionOnly == false ? (a.About == SupervisionAbout.Client ? SupervisionSaveAs.Client : SupervisionSaveAs.Staff) : a.SaveAs);
    (n.ToAssessment, n.GoalId, n.ToReview, n.Competency, n.ActionBy, n.ActionDue, n.ActionWhat) = (a.ToAssessment, a.GoalId, a.ToReview, a.Competency, a.ActionBy, a.ActionDue, a.ActionWhat);
    (n.QuoteKind, n.QuoteRef, n.QuoteLabel) = (a.QuoteKind ?? n.QuoteKind, a.QuoteRef ?? n.QuoteRef, a.QuoteLabel ?? n.QuoteLabel);
    return n;
}
app.MapPost("/api/appointment-centre/supervision/notes", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptSupervisionNoteRequest>(r);
    var page = SupervisionOf(asked.Key, s.Account, asked.StaffId ?? 0).Page;
    if (page is not { CanCompose: true } || string.IsNullOrWhiteSpace(asked.Body))
        return Ok(ToNode(new ApptSupervisionResultDto { Problem = "The note was not saved", Page = page! }));
    var n = Noted(new() { Id = Interlocked.Increment(ref lastId), CreatedAt = DateTime.Now, CreatedBy = (int)s.Account["userId"]! }, asked);
    var notes = supervisionNotes.GetOrAdd(asked.Key, _ => []);
    lock (notes) notes.Add(n);
    return Ok(ToNode(new ApptSupervisionResultDto { Page = SupervisionOf(asked.Key, s.Account, n.StaffId ?? 0).Page!, NoteId = n.Id }));
});
foreach (var (method, refused) in new[] { ("PUT", "The note was not saved"), ("DELETE", "The note was not deleted") })
    app.MapMethods("/api/appointment-centre/supervision/notes/{id:int}", [method], async (HttpRequest r, int id, string? key) =>
    {
        if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
        var asked = method == "PUT" ? await AskedAs<ApptSupervisionNoteRequest>(r) : new() { Key = key ?? "" };
        var notes = supervisionNotes.GetValueOrDefault(asked.Key) ?? [];
        var n = notes.FirstOrDefault(x => x.Id == id);
        var page = SupervisionOf(asked.Key, s.Account, n?.StaffId ?? 0).Page;
        if (n is null || page?.Notes.FirstOrDefault(x => x.Id == id) is not { CanChange: true } || method == "PUT" && string.IsNullOrWhiteSpace(asked.Body))
            return Ok(ToNode(new ApptSupervisionResultDto { Problem = refused, Page = page! }));
        lock (notes)
        {
            if (method == "PUT") Noted(n, asked);
            else (n.IsDeleted, n.DeletedAt, n.DeletedBy) = (true, DateTime.Now, (int)s.Account["userId"]!);
            (n.ModifiedAt, n.ModifiedBy) = (DateTime.Now, (int)s.Account["userId"]!);
        }
        return Ok(ToNode(new ApptSupervisionResultDto { Page = SupervisionOf(asked.Key, s.Account, n.StaffId ?? 0).Page!, NoteId = id }));
    });

// Hours over a span: the period the span asked names on the date asked (none: today), by the roster's rules with no pay
// calendar held (HoursRules): the day, its week, its pay fortnight, the dates asked, a fortnight from the date, else its
// 28-day claim period; with the pay fortnight the date falls in. The rows are those kept at the path, else none.
(DateTime From, DateTime To) SpanOf(ApptPeopleHoursSpan? span, DateTime date, DateTime? to) => span switch
{
    ApptPeopleHoursSpan.Day => (date, date),
    ApptPeopleHoursSpan.Week => HoursRules.WeekOf(date),
    ApptPeopleHoursSpan.PayPeriod => HoursRules.FortnightWithoutCalendar(date),
    ApptPeopleHoursSpan.Custom => (date, (to ?? date).Date),
    ApptPeopleHoursSpan.FortnightFromDate => (date, date.AddDays(13)),
    _ => HoursRules.ClaimPeriod([], date),
};
// What is kept at a path (or at the request's), read in its type.
T HeldAs<T>(string path) => Shape(typeof(T).Name, store.GetValueOrDefault(path))!.Deserialize<T>(json)!;
T KeptAs<T>(HttpRequest r) => HeldAs<T>(r.Path.Value!);
app.MapGet("/api/appointment-centre/hours/people", (HttpRequest r, ApptPeopleHoursSpan? span, DateTime? date, DateTime? to) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var (read, day) = (KeptAs<ApptPeopleHoursDto>(r), (date ?? Raldalio.Core.Time.NzClock.Today).Date);
    var ((from, end), fortnight) = (SpanOf(span, day, to), HoursRules.FortnightWithoutCalendar(day));
    (read.Span, read.PeriodFrom, read.PeriodTo, read.PeriodLabel) = (span ?? default, from, end, HoursRules.RangeLabel(from, end));
    (read.FortnightFrom, read.FortnightTo, read.FortnightLabel) = (fortnight.from, fortnight.to, HoursRules.RangeLabel(fortnight.from, fortnight.to));
    return Ok(ToNode(read));
});
app.MapGet("/api/appointment-centre/hours/availability", (HttpRequest r, ApptPeopleHoursSpan? span, DateTime? date, DateTime? to) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var (read, viewer) = (KeptAs<ApptHoursAvailabilityDto>(r), ViewerOf(s.Account));
    (read.Span, read.CanChange, read.CanRequest) = (span ?? default, viewer.CanChange, viewer.CanAskAvailability);
    (read.PeriodFrom, read.PeriodTo) = SpanOf(span, (date ?? Raldalio.Core.Time.NzClock.Today).Date, to);
    return Ok(ToNode(read));
});
// Trends: the dates asked, else the agency's weeks (the settings' defaults, none being held) ending today, as TrendRules
// holds them, with the start of the span before them, on the clock the pane reads. The rows are those kept at the path, else none.
app.MapGet("/api/appointment-centre/trends", (HttpRequest r, DateTime? from, DateTime? to) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var (read, set) = (KeptAs<ApptTrendsDto>(r), RosterSettings.Defaults);
    (read.From, read.To, read.BeforeFrom) = TrendRules.Period(from, to, set.TrendWeeks, Raldalio.Core.Time.NzClock.Today);
    (read.Weeks, read.Times, read.Percent, read.MinShifts, read.CountFar) = (set.TrendWeeks, set.TrendTimes, set.TrendPercent, set.TrendMinShifts, set.TrendCountFar);
    return Ok(ToNode(read));
});

// Forms: each right of the viewer (design, publish, file, read the history, read all, send complaints, read surveys)
// comes from the account (an administrator, or the Permissions.Forms constant naming it). Each form type is kept as
// its design (api/forms/types/{key}), its row in the list (api/forms/types). A new type is a draft, v1, from the
// starting design asked for, else empty (a new survey is a survey, to the audience and with the privacy asked for);
// a draft saved is kept as the draft, at the next version, by who saved it; publishing makes the draft the published
// body, at the draft's version, and leaves no draft; a draft discarded leaves the published one. Each write answers
// the design as saved.
bool Holds(JsonNode a, string permission) => (bool?)a["isSuperAdmin"] == true || a["permissions"]!.AsArray().Any(p => (string?)p == permission);
// Comms, Governance, Property, Residential and its pharmacies, and a person's availability: each read's rights are the
// viewer's, from the account (an administrator, or the Permissions constant the client's own code names for the flag;
// a house's access codes, which no key names, an administrator's), laid over what is kept at its path (else the lists
// written below it, as the store reads them) in the type the client reads, so what the screens write still reads back.
JsonNode? KeptAt(string path) => store.TryGetValue(path, out var kept) ? kept : new JsonObject(ListsBelow(path));
IResult Viewed(HttpRequest r, string type, Func<JsonNode, string, object> worked) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(Merge(Shape(type, KeptAt(r.Path.Value!.TrimEnd('/'))), ToNode(worked(s.Account, s.TenantId))));
// Broadcasts: the viewer who may broadcast to everyone (Permissions.Comms.BroadcastEveryone) reaches the organisation's other
// staff held, and may pick any team held; one who may broadcast to teams (BroadcastTeams) picks among the teams they lead;
// a team reaches its staff (its leader and members held) but the viewer. A broadcast sent is kept (api/comms/broadcasts)
// with its sender and the people it went to, frozen then, showing from today (NZ) to the day asked; the viewer's own read
// back as My broadcasts, in CommsRules' state on the day read (withdrawn by its sender), counted confirmed, and one opened
// names the people it went to, confirmed or not. Those it went to are shown it while CommsRules says it still shows to
// them, and confirm it read (when it asks them to), which is kept on it with the time.
IEnumerable<JsonObject> EveryoneOf(JsonNode a, string tenantId) => StaffOf(tenantId).Where(p => IdOf(p) != (int)a["userId"]!);
IEnumerable<JsonObject> BroadcastTeamsOf(JsonNode a) => Holds(a, Permissions.Comms.BroadcastEveryone) ? TeamsHeld()
    : Holds(a, Permissions.Comms.BroadcastTeams) ? TeamsHeld().Where(t => (int?)t["teamLeaderId"] == (int)a["userId"]!) : [];
IEnumerable<int> ReachedIn(JsonNode a, string tenantId, JsonObject team) => EveryoneOf(a, tenantId).Select(IdOf).Intersect(TeamPeopleOf(team));
IEnumerable<JsonObject> BroadcastsSent() => (store.GetValueOrDefault("/api/comms/broadcasts") as JsonArray ?? []).OfType<JsonObject>();
IEnumerable<JsonObject> BroadcastsKept(JsonNode a) => BroadcastsSent().Where(b => (int?)b["sentBy"] == (int)a["userId"]!);
bool ConfirmedBy(JsonObject kept, int userId) => (kept["confirmedBy"] as JsonObject)?.ContainsKey(userId.ToString()) == true;
Raldalio.Application.DTOs.Comms.CommsBroadcastRowDto BroadcastRowOf(JsonObject kept)
{
    var row = kept.Deserialize<Raldalio.Application.DTOs.Comms.CommsBroadcastRowDto>(json)!;
    row.State = Raldalio.Core.Comms.CommsRules.StateOf(row.FromDate, row.UntilDate, (bool?)kept["withdrawn"] == true, Raldalio.Core.Time.NzClock.Today);
    row.Confirmed = (kept["confirmedBy"] as JsonObject)?.Count ?? 0;
    return row;
}
IEnumerable<Raldalio.Application.DTOs.Comms.CommsBroadcastRowDto> BroadcastsOf(JsonNode a) => BroadcastsKept(a).Select(BroadcastRowOf);
app.MapGet("/api/comms/broadcasts", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(new Raldalio.Application.DTOs.Comms.CommsBroadcastsDto
    {
        Audience = new()
        {
            Everyone = Holds(s.Account, Permissions.Comms.BroadcastEveryone), EveryoneCount = EveryoneOf(s.Account, s.TenantId).Count(),
            Teams = [.. BroadcastTeamsOf(s.Account).Select(t => new Raldalio.Application.DTOs.Comms.CommsAudienceTeamDto { TeamId = (int)t["id"]!, Name = (string?)t["name"] ?? "", Count = ReachedIn(s.Account, s.TenantId, t).Count() })],
        },
        Mine = [.. BroadcastsOf(s.Account)],
    })));
app.MapGet("/api/comms/broadcasts/{id:int}", (HttpRequest r, int id) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : BroadcastsKept(s.Account).FirstOrDefault(b => (int?)b["id"] == id) is not { } kept ? Fail(404, "That broadcast was not found.")
    : Ok(ToNode(new Raldalio.Application.DTOs.Comms.CommsBroadcastDetailDto
    {
        Broadcast = BroadcastRowOf(kept),
        NotConfirmed = [.. kept["recipients"]!.AsArray().Select(p => PersonOf((int)p!)).OfType<JsonObject>().Where(p => !ConfirmedBy(kept, IdOf(p))).Select(p => new Raldalio.Application.DTOs.Comms.CommsReaderDto { UserId = IdOf(p), Name = NameOf(p) })],
        Confirmed = [.. kept["recipients"]!.AsArray().Select(p => PersonOf((int)p!)).OfType<JsonObject>().Where(p => ConfirmedBy(kept, IdOf(p)))
            .Select(p => new Raldalio.Application.DTOs.Comms.CommsReaderDto { UserId = IdOf(p), Name = NameOf(p), ConfirmedAt = (DateTime?)kept["confirmedBy"]![IdOf(p).ToString()] })],
    })));
app.MapPost("/api/comms/broadcasts", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<Raldalio.Application.DTOs.Comms.NewBroadcastRequest>(r);
    var (everyone, teams) = (asked.All && Holds(s.Account, Permissions.Comms.BroadcastEveryone), BroadcastTeamsOf(s.Account).Where(t => asked.All || asked.TeamIds.Contains((int)t["id"]!)).ToList());
    List<int> to = everyone ? [.. EveryoneOf(s.Account, s.TenantId).Select(IdOf)] : [.. teams.SelectMany(t => ReachedIn(s.Account, s.TenantId, t)).Distinct()];
    if (to.Count == 0) return Ok(ToNode(Raldalio.Application.DTOs.Comms.CommsWriteResultDto.Refused("There is nobody to broadcast to.")));
    var id = Interlocked.Increment(ref lastId);
    var kept = (JsonObject)ToNode(new Raldalio.Application.DTOs.Comms.CommsBroadcastRowDto
    {
        Id = id, Reference = Raldalio.Core.Comms.CommsRules.BroadcastReference(id), Title = asked.Title.Trim(), Body = asked.Body.Trim(),
        To = everyone ? "Everyone" : string.Join(", ", teams.Select(t => (string?)t["name"])),
        Reached = to.Count, FromDate = Raldalio.Core.Time.NzClock.Today, UntilDate = asked.UntilDate.Date, ConfirmRead = asked.ConfirmRead, CreatedAt = DateTime.UtcNow,
    })!;
    (kept["sentBy"], kept["recipients"]) = ((int)s.Account["userId"]!, ToNode(to));
    var list = ListAt("/api/comms/broadcasts");
    lock (list) list.Add(kept);
    return Ok(ToNode(Raldalio.Application.DTOs.Comms.CommsWriteResultDto.Done(id)));
});
app.MapGet("/api/comms/broadcasts/showing", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(BroadcastsSent().Where(b => b["recipients"]!.AsArray().Any(p => (int?)p == (int)s.Account["userId"]!)
        && Raldalio.Core.Comms.CommsRules.StillShows(BroadcastRowOf(b).State, (bool?)b["confirmRead"] == true, ConfirmedBy(b, (int)s.Account["userId"]!)))
        .Select(b => new Raldalio.Application.DTOs.Comms.CommsShowingBroadcastDto
        {
            Id = (int)b["id"]!, Title = (string?)b["title"] ?? "", Body = (string?)b["body"] ?? "", By = PersonOf((int)b["sentBy"]!) is { } by ? NameOf(by) : "",
            FromDate = (DateTime)b["fromDate"]!, ConfirmRead = (bool?)b["confirmRead"] == true,
        }))));
app.MapPost("/api/comms/broadcasts/{id:int}/confirm", (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var me = (int)s.Account["userId"]!;
    if (BroadcastsSent().FirstOrDefault(b => (int?)b["id"] == id && b["recipients"]!.AsArray().Any(p => (int?)p == me)) is not { } kept)
        return Ok(ToNode(Raldalio.Application.DTOs.Comms.CommsWriteResultDto.Refused("That broadcast was not sent to you.")));
    lock (kept) ((JsonObject)(kept["confirmedBy"] ??= new JsonObject()))[me.ToString()] ??= DateTime.UtcNow;
    return Ok(ToNode(Raldalio.Application.DTOs.Comms.CommsWriteResultDto.Done(id)));
});
app.MapPost("/api/comms/broadcasts/{id:int}/withdraw", (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (BroadcastsKept(s.Account).FirstOrDefault(b => (int?)b["id"] == id) is not { } kept) return Ok(ToNode(Raldalio.Application.DTOs.Comms.CommsWriteResultDto.Refused("That broadcast was not found.")));
    kept["withdrawn"] = true;
    return Ok(ToNode(Raldalio.Application.DTOs.Comms.CommsWriteResultDto.Done(id)));
});
// A letter saved is kept in the list Letters reads (api/comms/letters), laid over the letter it names (none: a new one, with
// a new id), with when and by whom it was saved.
app.MapPost("/api/comms/letters", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var (body, letters) = (await BodyOf(r) as JsonObject ?? new JsonObject(), ListAt("/api/comms/letters"));
    lock (letters)
    {
        var held = letters.OfType<JsonObject>().FirstOrDefault(l => body["id"] is { } named && l["id"]?.ToString() == named.ToString());
        var letter = (JsonObject)Shape("CommsLetterDto", Merge(held, body))!;
        (letter["id"], letter["savedAt"], letter["savedBy"]) = (held?["id"]?.DeepClone() ?? Interlocked.Increment(ref lastId), DateTime.UtcNow, (string)s.Account["name"]!);
        if (held is null) letters.Add(letter); else letters[letters.IndexOf(held)] = letter;
        return Ok(ToNode(Raldalio.Application.DTOs.Comms.CommsWriteResultDto.Done((int)letter["id"]!)));
    }
});
app.MapGet("/api/comms", (HttpRequest r) => Viewed(r, "CommsCentreDto", (a, _) => new
{
    Viewer = new Raldalio.Application.DTOs.Comms.CommsViewerDto
    {
        UserId = (int)a["userId"]!, Name = (string)a["name"]!, CanMerge = Holds(a, Permissions.Comms.MergeSend), CanWriteLetters = Holds(a, Permissions.Comms.LettersChange),
        CanLetterhead = Holds(a, Permissions.Comms.LetterheadChange), CanBroadcastTeams = Holds(a, Permissions.Comms.BroadcastTeams),
        CanBroadcastEveryone = Holds(a, Permissions.Comms.BroadcastEveryone), CanSeeSent = Holds(a, Permissions.Comms.SentView), CanShareGroups = Holds(a, Permissions.Comms.GroupsManage),
    },
    MyBroadcastsShowing = BroadcastsOf(a).Count(b => b.State == Raldalio.Core.Comms.BroadcastState.Showing),
}));
app.MapGet("/api/governance", (HttpRequest r) => Viewed(r, "GovCentreDto", (a, t) => new
{
    Today = DateTime.Today, YearStart = Raldalio.Core.Governance.GovernanceRules.YearStart(DateTime.Today),
    Viewer = new Raldalio.Application.DTOs.Governance.GovViewerDto
    {
        UserId = (int)a["userId"]!, CanView = Holds(a, Permissions.Governance.View), CanChange = Holds(a, Permissions.Governance.Change),
        Board = Holds(a, Permissions.Governance.BoardView), CanBoardChange = Holds(a, Permissions.Governance.BoardChange), CanChangeContracts = Holds(a, Permissions.Governance.ContractsChange),
    },
    People = StaffOf(t).Select(p => new Raldalio.Application.DTOs.Governance.GovPersonDto
        { Id = IdOf(p), Name = NameOf(p), Role = (string?)RoleOf(p)?["roleName"], Manager = (AuthorityLevel)((int?)RoleOf(p)?["authorityLevel"] ?? 0) >= AuthorityLevel.Management }),
    Plan = Merge(Shape("GovPlanDto", KeptAt("/api/governance/plan")), new JsonObject { ["yearStart"] = Raldalio.Core.Governance.GovernanceRules.YearStart(DateTime.Today) }),
    Incidents = FormsFiled(SystemForms.Incident).Select(f => new Raldalio.Application.DTOs.Governance.GovIncidentDto
        { FormId = f.Id, Reference = f.Reference, Date = f.Happened ?? f.ModifiedAt, Type = f.TypeName, Severity = f.Level, Closed = f.ClosedAt }),
    Complaints = FormsFiled(SystemForms.Complaint).Select(f => new Raldalio.Application.DTOs.Governance.GovComplaintDto
        { FormId = f.Id, Reference = f.Reference, Received = f.SubmittedAt ?? f.ModifiedAt, Status = f.Status, Resolved = f.ClosedAt is not null }),
}));
// Governance's registers: a risk, requirement, document, action, interest, resolution or finance setting saved from the drawer
// is its register's row, in the type the centre lists: what was sent laid over the row it names by its id, else a new row with
// a new id, numbered after the register's last where its rows are (a risk, an action), a resolution given its reference in its
// year's count (GovernanceRules), an action made now and open until it is closed, a finance setting set by the decision named. A plan
// action is the row of the priority it names, or of a new priority named, under the plan. Each write answers the row's id.
// Incidents and complaints are the forms of those types filed in the Forms centre (api/forms), none where none are. Its people
// are the organisation's staff, each a manager, who may own a row, where their position's band is Management or above.
IEnumerable<FormListRowDto> FormsFiled(string key) => (store.GetValueOrDefault("/api/forms") as JsonArray ?? []).OfType<JsonObject>()
    .Where(f => (string?)f["typeKey"] == key).Select(f => f.Deserialize<FormListRowDto>(defaults)!);
app.MapPost("/api/governance/{register:regex(^(risks|compliance|documents|actions|interests|resolutions|finance)$)}", async (HttpRequest r, string register) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var sent = await BodyOf(r) as JsonObject ?? new JsonObject();
    var type = typeof(Raldalio.Application.DTOs.Governance.GovCentreDto).GetProperties()
        .First(p => string.Equals(p.Name, register, StringComparison.OrdinalIgnoreCase)).PropertyType.GetGenericArguments()[0];
    var rows = ListAt($"/api/governance/{register}");
    lock (rows)
    {
        var held = rows.OfType<JsonObject>().FirstOrDefault(i => (int?)i["id"] is { } id && id == (int?)sent["id"]);
        if (held is null)
        {
            sent["id"] = Interlocked.Increment(ref lastId);
            if (type.GetProperty("CreatedAt") is not null) sent["createdAt"] = DateTime.Now;
            if (type.GetProperty("Number") is not null) sent["number"] = rows.Select(i => (int?)i?["number"] ?? 0).DefaultIfEmpty().Max() + 1;
            if (type.GetProperty("Ref") is not null && DateTime.TryParse((string?)sent["date"], out var on))
                sent["ref"] = Raldalio.Core.Governance.GovernanceRules.ResolutionRef(on.Year, rows.Count(i => DateTime.TryParse((string?)i?["date"], out var d) && d.Year == on.Year) + 1);
        }
        if (type.GetProperty("Status") is not null) sent["status"] = ToNode(sent["closedOn"] is null ? Raldalio.Core.Governance.GovActionStatus.Open : Raldalio.Core.Governance.GovActionStatus.Complete);
        if (sent["decisionItemId"] is { } decision) sent["setByItemId"] = decision.DeepClone();
        var row = Shape(type.Name, Merge(held, sent))!;
        if (held is null) rows.Add(row); else rows[rows.IndexOf(held)] = row;
        return Ok(ToNode(Raldalio.Application.DTOs.Governance.GovWriteResultDto.Done((int)row["id"]!)));
    }
});
app.MapPost("/api/governance/plan/actions", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var sent = await BodyOf(r) as JsonObject ?? new JsonObject();
    var priorities = ListAt("/api/governance/plan/priorities");
    lock (priorities)
    {
        var priority = priorities.OfType<JsonObject>().FirstOrDefault(p => (int?)p["id"] == (int?)sent["priorityId"]);
        if (priority is null)
            priorities.Add(priority = new JsonObject { ["id"] = Interlocked.Increment(ref lastId), ["name"] = (string?)sent["newPriority"] ?? "", ["actions"] = new JsonArray() });
        var held = priorities.SelectMany(p => p!["actions"]!.AsArray()).OfType<JsonObject>().FirstOrDefault(i => (int?)i["id"] is { } id && id == (int?)sent["id"]);
        held?.Parent?.AsArray().Remove(held);
        (sent["id"], sent["priorityId"]) = ((int?)held?["id"] ?? Interlocked.Increment(ref lastId), (int)priority["id"]!);
        var row = Shape("GovPlanActionDto", Merge(held, sent))!;
        priority["actions"]!.AsArray().Add(row);
        return Ok(ToNode(Raldalio.Application.DTOs.Governance.GovWriteResultDto.Done((int)row["id"]!)));
    }
});
// A note composed in the drawer on a register's row is laid over that row, where the centre reads it: a risk's review sets its
// likelihood, consequence and next review; a plan action's or a board action's update sets the progress (in GovernanceRules'
// words) or status picked, an action completing closed on the update's day, one reopened open again; a requirement done is
// last done then and next due rolled forward from it (GovernanceRules.RollForward); an interest ceased carries its day and
// reason. The note heads the row's reviews, updates or done, dated as sent, made now, by the viewer. Each write answers the
// row's id, or that it is not there.
async Task<IResult> Composed<T>(HttpRequest r, string register, string? notes, Func<T, int> idOf, Func<JsonObject, T, Raldalio.Application.DTOs.Governance.GovEntryDto?> lay)
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var sent = await AskedAs<T>(r);
    var rows = ListAt($"/api/governance/{register}");
    lock (rows)
    {
        // A plan action is found under its priority.
        if (rows.OfType<JsonObject>().SelectMany(i => i["actions"] is JsonArray a ? a.OfType<JsonObject>() : [i]).FirstOrDefault(i => (int?)i["id"] == idOf(sent)) is not { } row)
            return Ok(ToNode(Raldalio.Application.DTOs.Governance.GovWriteResultDto.Refused("That record is not on the register.")));
        if (lay(row, sent) is { } note)
        {
            (note.Id, note.At, note.By) = (Interlocked.Increment(ref lastId), DateTime.Now, (string)s.Account["name"]!);
            row[notes!]!.AsArray().Insert(0, ToNode(note));
        }
        return Ok(ToNode(Raldalio.Application.DTOs.Governance.GovWriteResultDto.Done(idOf(sent))));
    }
}
app.MapPost("/api/governance/risks/reviews", (HttpRequest r) => Composed<Raldalio.Application.DTOs.Governance.GovRiskReviewRequest>(r, "risks", "reviews", q => q.RiskId, (row, q) =>
{
    (row["likelihood"], row["consequence"], row["nextReview"]) = (q.Likelihood, q.Consequence, q.NextReview);
    return new() { OnDate = DateTime.Today, Text = q.Outcome };
}));
app.MapPost("/api/governance/plan/updates", (HttpRequest r) => Composed<Raldalio.Application.DTOs.Governance.GovUpdateRequest>(r, "plan/priorities", "updates", q => q.RecordId, (row, q) =>
{
    foreach (var p in Raldalio.Core.Governance.GovernanceRules.ProgressOrder.Where(p => Raldalio.Core.Governance.GovernanceRules.Word(p) == q.State)) row["progress"] = ToNode(p);
    return new() { OnDate = q.OnDate ?? DateTime.Today, Text = q.Text, State = q.State };
}));
app.MapPost("/api/governance/actions/updates", (HttpRequest r) => Composed<Raldalio.Application.DTOs.Governance.GovUpdateRequest>(r, "actions", "updates", q => q.RecordId, (row, q) =>
{
    var done = q.State == nameof(Raldalio.Core.Governance.GovActionStatus.Complete);
    (row["status"], row["closedOn"]) = (ToNode(done ? Raldalio.Core.Governance.GovActionStatus.Complete : Raldalio.Core.Governance.GovActionStatus.Open),
        done ? row["closedOn"]?.DeepClone() ?? (JsonNode)(q.OnDate ?? DateTime.Today) : null);
    return new() { OnDate = q.OnDate ?? DateTime.Today, Text = q.Text, State = q.State };
}));
app.MapPost("/api/governance/compliance/done", (HttpRequest r) => Composed<Raldalio.Application.DTOs.Governance.GovComplianceDoneRequest>(r, "compliance", "done", q => q.ComplianceId, (row, q) =>
{
    var held = row.Deserialize<Raldalio.Application.DTOs.Governance.GovComplianceDto>(json)!;
    (row["lastDone"], row["nextDue"]) = (held.LastDone > q.DoneOn ? held.LastDone : q.DoneOn, Raldalio.Core.Governance.GovernanceRules.RollForward(held.NextDue, held.Frequency, q.DoneOn));
    return new() { OnDate = q.DoneOn, Text = q.Text };
}));
app.MapPost("/api/governance/interests/cease", (HttpRequest r) => Composed<Raldalio.Application.DTOs.Governance.GovCeaseRequest>(r, "interests", null, q => q.InterestId, (row, q) =>
{
    (row["ceasedOn"], row["ceasedReason"]) = (q.CeasedOn, q.Reason);
    return null;
}));
// Property: an item added is kept in store at its office, in the list the centre reads (api/property/items), of the kind
// asked for, made first (api/property/kinds) where the request names a new one; issuing moves the items asked out to the
// person, or the office alone, on the day asked. The centre's offices are the organisation's (kept on Visitors), and its
// people the organisation's staff held.
app.MapGet("/api/property", (HttpRequest r) => Viewed(r, "PropertyCentreDto", (a, tenant) => new
{
    Viewer = new Raldalio.Application.DTOs.Property.PropertyViewerDto
    {
        UserId = (int)a["userId"]!, Name = (string)a["name"]!, CanView = Holds(a, Permissions.Property.View), CanChange = Holds(a, Permissions.Property.Change),
        CanDelete = Holds(a, Permissions.Property.Delete), CanBook = Holds(a, Permissions.Property.PoolCars),
    },
    Offices = OfficesHeld().Select(o => new Raldalio.Application.DTOs.Property.PropertyOfficeDto { Id = (int)o["id"]!, Name = (string?)o["name"] ?? "" }),
    People = StaffOf(tenant)
        .Select(p => new Raldalio.Application.DTOs.Property.PropertyPersonDto { Id = IdOf(p), Name = NameOf(p), Position = (string?)RoleOf(p)?["roleName"] }),
}));
app.MapPost("/api/property/items", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var asked = await AskedAs<Raldalio.Application.DTOs.Property.AddPropertyItemRequest>(r);
    var kindId = asked.KindId ?? Interlocked.Increment(ref lastId);
    if (asked.KindId is null)
    {
        var kinds = ListAt("/api/property/kinds");
        lock (kinds) kinds.Add(ToNode(new Raldalio.Application.DTOs.Property.PropertyKindDto
        {
            Id = kindId, Name = (asked.NewKindName ?? "").Trim(),
            Details = [.. asked.NewKindDetails.Select((d, n) => new Raldalio.Application.DTOs.Property.PropertyDetailDto
                { Id = Interlocked.Increment(ref lastId), Name = d.Name, Type = d.Type, WarnDays = d.WarnDays, SortOrder = n })],
        }));
    }
    var item = new Raldalio.Application.DTOs.Property.PropertyItemRowDto
    {
        Id = Interlocked.Increment(ref lastId), KindId = kindId, Ident = asked.Ident.Trim(), Model = asked.Model, OfficeId = asked.OfficeId, IsPool = asked.IsPool,
        Status = Raldalio.Application.DTOs.Property.PropertyStatus.InStore, Details = asked.Values.Where(v => v.Value is not null).ToDictionary(v => v.Key, v => v.Value!),
    };
    var items = ListAt("/api/property/items");
    lock (items) items.Add(ToNode(item));
    return Ok(ToNode(Raldalio.Application.DTOs.Property.PropertyWriteResultDto.Done(item.Id)));
});
app.MapPost("/api/property/issue", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var asked = await AskedAs<Raldalio.Application.DTOs.Property.IssuePropertyRequest>(r);
    var items = ListAt("/api/property/items");
    lock (items)
        foreach (var item in items.OfType<JsonObject>().Where(i => asked.ItemIds.Contains((int)i["id"]!)))
            (item["status"], item["holderUserId"], item["heldByOffice"], item["officeId"], item["since"]) =
                (ToNode(Raldalio.Application.DTOs.Property.PropertyStatus.Issued), asked.OfficeOnly ? null : asked.UserId, asked.OfficeOnly, asked.OfficeId, asked.Date);
    return Ok(ToNode(Raldalio.Application.DTOs.Property.PropertyWriteResultDto.Done()));
});
app.MapGet("/api/pharmacies", (HttpRequest r) => Viewed(r, "PharmaciesCentreDto", (a, _) => new
{
    Today = DateTime.Today, CanChange = Holds(a, Permissions.ResidentialPharmacies.Change), CanDecide = Holds(a, Permissions.ResidentialPharmacies.Decide),
    Pharmacies = store.GetValueOrDefault("/api/pharmacies/list") as JsonArray ?? [],
}));
// A pharmacy added is kept in the list the centre reads (api/pharmacies/list) as its row: what was sent, with a new id, on,
// and with no login yet.
app.MapPost("/api/pharmacies/list", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var row = Shape("PharmacyRowDto", Merge(await BodyOf(r), new JsonObject { ["id"] = Interlocked.Increment(ref lastId), ["isActive"] = true }))!;
    var list = ListAt("/api/pharmacies/list");
    lock (list) list.Add(row);
    return Ok(ToNode(new Raldalio.Application.DTOs.ResidentialHouses.PharmacyWriteResultDto { Done = $"{row["name"]} added." }));
});
// A pharmacy saved is what was sent laid over its row there.
app.MapPut("/api/pharmacies/list/{id:int}", async (HttpRequest r, int id) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var (sent, list) = (await BodyOf(r), ListAt("/api/pharmacies/list"));
    lock (list)
    {
        if (list.OfType<JsonObject>().FirstOrDefault(p => (int?)p["id"] == id) is not { } held)
            return Ok(ToNode(new Raldalio.Application.DTOs.ResidentialHouses.PharmacyWriteResultDto { Problem = "That pharmacy was not found." }));
        var row = Shape("PharmacyRowDto", Merge(held, sent))!;
        list[list.IndexOf(held)] = row;
        return Ok(ToNode(new Raldalio.Application.DTOs.ResidentialHouses.PharmacyWriteResultDto { Done = $"{row["name"]} saved." }));
    }
});
// A house's viewer: Add site and Close need Manage teams as well as changing houses (HouseFlows' words); safety is read,
// logged (hazards raised) and decided; the property log is the property's own users' or safety's.
Raldalio.Application.DTOs.ResidentialHouses.HouseViewerDto HouseViewerOf(JsonNode a) => new()
{
    CanCreateOrClose = Holds(a, Permissions.ResidentialHouses.Change) && Holds(a, Permissions.Teams.Manage), CanChangeHouse = Holds(a, Permissions.ResidentialHouses.Change),
    CanDeleteRooms = Holds(a, Permissions.ResidentialHouses.RoomsDelete), CanSeeTenancy = Holds(a, Permissions.ResidentialHouses.TenancyView),
    CanChangeTenancy = Holds(a, Permissions.ResidentialHouses.TenancyChange), CanChangeResidents = Holds(a, Permissions.ResidentialHouses.ResidentsChange),
    CanRemovePlacements = Holds(a, Permissions.ResidentialHouses.ResidentsDelete), CanChangeAbsences = Holds(a, Permissions.ResidentialHouses.AbsencesChange),
    CanDeleteAbsences = Holds(a, Permissions.ResidentialHouses.AbsencesDelete), CanChangeStaff = Holds(a, Permissions.ResidentialHouses.StaffChange),
    CanWriteNotes = Holds(a, Permissions.ResidentialHouses.LogChange), CanSeeReceipts = Holds(a, Permissions.ResidentialHouses.ReceiptsView),
    CanChangeSettings = Holds(a, Permissions.ResidentialHouses.SettingsChange), CanSeeFund = Holds(a, Permissions.ResidentialHouses.FundView),
    CanSpend = Holds(a, Permissions.ResidentialHouses.FundChange), CanDecideFund = Holds(a, Permissions.ResidentialHouses.FundDecide),
    CanSeeProperty = Holds(a, Permissions.ResidentialHouses.PropertyView), CanChangeProperty = Holds(a, Permissions.ResidentialHouses.PropertyChange),
    CanSeeSafety = Holds(a, Permissions.ResidentialHouses.SafetyView), CanLogSafety = Holds(a, Permissions.ResidentialHouses.SafetyChange),
    CanChangeSafety = Holds(a, Permissions.ResidentialHouses.SafetyDecide),
    CanLogProperty = Holds(a, Permissions.ResidentialHouses.PropertyChange) || Holds(a, Permissions.ResidentialHouses.SafetyChange),
    CanSeeCodes = (bool?)a["isSuperAdmin"] == true, CanChangeCodes = (bool?)a["isSuperAdmin"] == true, CanSeeMedications = Holds(a, Permissions.Medications.View),
    CanSeePharmacies = Holds(a, Permissions.ResidentialPharmacies.View), CanSetStaffing = Holds(a, Permissions.ResidentialHouses.StaffingChange),
};
// The houses added are kept as a list at api/residential/houses, each as the house page reads it (shapes.txt), open until
// a status is saved for it: the centre reads a row for each, and a house opened reads as kept, with the viewer laid over it;
// a viewer whose position does not see houses reaches none.
JsonNode? HouseOf(JsonNode house) => Merge(Shape("HouseDto", house),
    (int?)house["status"] is null or 0 ? new JsonObject { ["status"] = (int)Raldalio.Core.Houses.HouseStatus.Active } : null);
app.MapGet("/api/residential/houses", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(new Raldalio.Application.DTOs.ResidentialHouses.HousesCentreDto
    {
        Today = DateTime.Today, Now = DateTime.Now, Viewer = HouseViewerOf(s.Account),
        Houses = [.. (Holds(s.Account, Permissions.ResidentialHouses.View) && store.TryGetValue("/api/residential/houses", out var kept) && kept is JsonArray houses
            ? houses.OfType<JsonObject>() : []).Select(h =>
        {
            var row = Shape("HouseRowDto", HouseOf(h))!.Deserialize<Raldalio.Application.DTOs.ResidentialHouses.HouseRowDto>(json)!;
            (row.Suburb, row.AddressLine) = ((string?)h["address"]?["suburb"], (string?)h["address"]?["line1"]);
            // The row names the house's manager, and counts its residents living there today and those moving in (HouseRules).
            var placed = h["residents"]!.Deserialize<List<Raldalio.Application.DTOs.ResidentialHouses.ResidentRowDto>>(json)!
                .Select(x => Raldalio.Core.Houses.HouseRules.Placement(x.EntryDate, x.ExitDate, DateTime.Today)).ToList();
            (row.HouseManager, row.Current, row.MovingIn) = ((string?)h["houseManager"]?["name"],
                placed.Count(Raldalio.Core.Houses.HouseRules.CountsInOccupancy), placed.Count(x => x == Raldalio.Core.Houses.PlacementState.MovingIn));
            return row;
        })],
    })));
app.MapGet("/api/residential/houses/{id:int}", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Holds(s.Account, Permissions.ResidentialHouses.View) && Held(r.Path.Value!) is { } house ? Ok(Merge(HouseOf(house), ToNode(new { Today = DateTime.Today, Now = DateTime.Now, Viewer = HouseViewerOf(s.Account) })))
    : Fail(404, "That house was not found."));
// A house added is kept in that list with a place of its own (a new id), where its medicines board, residents and rounds are
// read; a house edited is what was sent laid over it there, so the centre and the house page read the edit. The leader picked
// (LeaderId), one of the organisation's staff as the leaders' search names them, is kept as the house's manager; an edit
// that names one changes it.
JsonNode? ManagerOf(string tenantId, JsonNode? sent) => StaffOf(tenantId).Where(p => IdOf(p) == (int?)sent?["leaderId"]).Select(p => ToNode(HousePersonOf(p))).FirstOrDefault();
app.MapPost("/api/residential/houses", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var sent = await BodyOf(r);
    var house = Shape("HouseDto", Merge(sent, new JsonObject { ["id"] = Interlocked.Increment(ref lastId), ["placeId"] = Interlocked.Increment(ref lastId), ["houseManager"] = ManagerOf(s.TenantId, sent) }))!;
    var houses = ListAt("/api/residential/houses");
    lock (houses) houses.Add(house);
    return Ok(ToNode(Raldalio.Application.DTOs.ResidentialHouses.HouseWriteResultDto.Done((int)house["id"]!)));
});
app.MapPut("/api/residential/houses/{id:int}", async (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var (sent, houses) = (await BodyOf(r), ListAt("/api/residential/houses"));
    lock (houses)
    {
        if (houses.OfType<JsonObject>().FirstOrDefault(h => (int?)h["id"] == id) is not { } house) return Fail(404, "That house was not found.");
        houses[houses.IndexOf(house)] = Shape("HouseDto", Merge(Merge(house, sent), new JsonObject { ["houseManager"] = ManagerOf(s.TenantId, sent) }));
    }
    return Ok(ToNode(Raldalio.Application.DTOs.ResidentialHouses.HouseWriteResultDto.Done(id)));
});
// A resident placed is a row of the house's residents: the client picked, by name, from the entry date asked (else today),
// moving in until then (HouseRules), with the room and notes given. Those who may be placed are the organisation's clients
// held whose name holds the words, but those living in the house already.
app.MapGet("/api/residential/houses/{id:int}/residents/candidates", (HttpRequest r, int id, string? q) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(People().Where(p => InOrganisation(p, s.TenantId) && IsClient(p) && NameOf(p).Contains((q ?? "").Trim(), StringComparison.OrdinalIgnoreCase)
            && !(Held($"/api/residential/houses/{id}")?["residents"] as JsonArray ?? []).Any(x => (int?)x?["clientId"] == IdOf(p)))
        .Select(p => new Raldalio.Application.DTOs.ResidentialHouses.HouseCandidateDto { Id = IdOf(p), Name = NameOf(p) }).ToList())));
app.MapPost("/api/residential/houses/{id:int}/residents", async (HttpRequest r, int id) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var (sent, houses) = (await AskedAs<Raldalio.Application.DTOs.ResidentialHouses.PlaceResidentRequest>(r), ListAt("/api/residential/houses"));
    lock (houses)
    {
        if (houses.OfType<JsonObject>().FirstOrDefault(h => (int?)h["id"] == id) is not { } house) return Fail(404, "That house was not found.");
        if (PersonOf(sent.ClientId) is not { } client) return Ok(ToNode(Raldalio.Application.DTOs.ResidentialHouses.HouseWriteResultDto.Refused("Choose the resident.")));
        var entry = (sent.EntryDate ?? DateTime.Today).Date;
        var row = new Raldalio.Application.DTOs.ResidentialHouses.ResidentRowDto { PlacementId = Interlocked.Increment(ref lastId), ClientId = sent.ClientId, Name = NameOf(client),
            RoomId = sent.RoomId, EntryDate = entry, State = Raldalio.Core.Houses.HouseRules.Placement(entry, null, DateTime.Today), Notes = sent.Notes };
        house["residents"]!.AsArray().Add(ToNode(row));
        return Ok(ToNode(Raldalio.Application.DTOs.ResidentialHouses.HouseWriteResultDto.Done(row.PlacementId)));
    }
});
// A place's medicines board is its house's: the day asked (else today), now, the rounds (MedicationRules' windows, in its
// words), the round in progress and the one the board opens at, and a row for each resident of the house living there that
// day (HouseRules), by name, their lines the medicines kept for them (none, as no screen puts one on a chart).
app.MapGet("/api/medications/places/{placeId:int}/board", (HttpRequest r, int placeId, DateTime? on) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    if ((store.GetValueOrDefault("/api/residential/houses") as JsonArray ?? []).OfType<JsonObject>().FirstOrDefault(h => (int?)h["placeId"] == placeId) is not { } house)
        return Fail(404, "That place was not found.");
    var (day, now) = ((on ?? Raldalio.Core.Time.NzClock.Today).Date, Raldalio.Core.Time.NzClock.Now);
    return Ok(ToNode(new Raldalio.Application.DTOs.Medications.PlaceBoardDto
    {
        Day = day, Now = now, NowRound = Raldalio.Core.Medications.MedicationRules.RoundNow(now), OpenRound = Raldalio.Core.Medications.MedicationRules.BoardRound(now),
        Rounds = [.. Raldalio.Core.Medications.MedicationRules.Windows.Select(w => new Raldalio.Application.DTOs.Medications.BoardRoundDto
            { Label = Raldalio.Core.Medications.MedicationRules.RoundWord(w.Round), Round = w.Round, From = w.From, To = w.To })],
        Residents = [.. house["residents"]!.Deserialize<List<Raldalio.Application.DTOs.ResidentialHouses.ResidentRowDto>>(json)!
            .Where(x => Raldalio.Core.Houses.HouseRules.CountsInOccupancy(Raldalio.Core.Houses.HouseRules.Placement(x.EntryDate, x.ExitDate, day)))
            .Select(x => new Raldalio.Application.DTOs.Medications.BoardResidentDto { ClientId = x.ClientId, Name = x.Name, Room = x.Room })],
    }));
});
// Who may lead a new house (its form cannot be sent without one): the organisation's staff held whose name holds the words.
Raldalio.Application.DTOs.ResidentialHouses.HousePersonDto HousePersonOf(JsonObject p) => new() { Id = IdOf(p), Name = NameOf(p), Position = (string?)RoleOf(p)?["roleName"], Email = (string?)p["email"] };
app.MapGet("/api/residential/candidates/leaders", (HttpRequest r, string? q) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(StaffOf(s.TenantId).Where(p => NameOf(p).Contains((q ?? "").Trim(), StringComparison.OrdinalIgnoreCase)).Select(HousePersonOf).ToList())));
// A person's availability: who they are, whether the viewer changes it (the roster's change right) or only asks for it,
// and the weekly blocks added for them, in BlockRules' words; their Leave is each sick spell kept for them (SickOf,
// above), from its first day to its end, as leave named as the sick leave balance is (LeaveRequestRules.NameOf). A
// weekly block saved is kept, a series of its own (one saved again with its series replaces it), in a list at its path.
app.MapPost("/api/appointment-centre/blocks/weekly", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var block = await BodyOf(r) as JsonObject ?? new JsonObject();
    var series = (int?)block["seriesId"] ?? Interlocked.Increment(ref lastId);
    block["seriesId"] = series;
    var blocks = ListAt(r.Path.Value!);
    lock (blocks)
    {
        foreach (var same in blocks.Where(b => (int?)b?["seriesId"] == series).ToList()) blocks.Remove(same);
        blocks.Add(block);
    }
    return Ok(ToNode(new ApptBlockResultDto { SeriesId = series }));
});
// A one-day block and a client's time away: each saved is kept as the absence it reads back as (time away from its first day
// to the day after its last, BlockRules.AwayEnd), keyed "a" and its id (one saved again with its key replaces it), in its
// reason's zone and name as the roster holds them (else BlockRules' zone, a client's being away, and the zone's name), in a
// list at its path that the availability below reads as the person's Days and Away.
async Task<IResult> SaveAbsence(HttpRequest r, Func<JsonObject, ApptAbsenceDto> asAbsence)
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var body = await BodyOf(r) as JsonObject ?? new JsonObject();
    var a = asAbsence(body);
    a.Key = (string?)body["key"] is { } k && Raldalio.Client.Appointments.AvailabilityKeys.IsAbsence(k) ? k : $"a{Interlocked.Increment(ref lastId)}";
    var reason = HeldAs<ApptCentreDto>("/api/appointment-centre").BlockReasons.FirstOrDefault(x => x.Id == a.BlockReasonId);
    (a.Kind, a.IsClient) = (AbsenceKind.Block, PersonOf(a.PersonId) is { } p && IsClient(p));
    a.Zone = reason?.Zone ?? BlockRules.Zone(null, a.IsClient);
    a.Label = reason?.Name ?? Raldalio.Client.Appointments.AvailabilityWords.ZoneWord(a.Zone);
    var blocks = ListAt(r.Path.Value!);
    lock (blocks)
    {
        foreach (var same in blocks.Where(x => (string?)x?["key"] == a.Key).ToList()) blocks.Remove(same);
        blocks.Add(ToNode(a));
    }
    return Ok(ToNode(new ApptBlockResultDto { Key = a.Key }));
}
app.MapPost("/api/appointment-centre/blocks/day", (HttpRequest r) => SaveAbsence(r, body => body.Deserialize<ApptDayBlockRequest>(json) is { } d
    ? new() { PersonId = d.PersonId, BlockReasonId = d.ReasonId, Start = d.Start, End = d.End, Note = d.Note } : new()));
// A one-day or weekly block's check: its times as BlockRules has them (in the one day, the end after the start, on the
// quarter hour), else refused in BlockRules' words, marked as the form marks times it cannot read.
IResult BlockChecked(HttpRequest r, string? why, DateTime date) => SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(ToNode(why is null ? new ApptBlockResultDto() : new() { Checks = [new() { Code = ApptCheckCode.Times, Level = ApptCheckLevel.Refuse, Date = date, Label = "Fix", Text = why }] }));
app.MapPost("/api/appointment-centre/blocks/day/check", async (HttpRequest r) =>
    { var d = await AskedAs<ApptDayBlockRequest>(r); return BlockChecked(r, BlockRules.TimesProblem(d.Start, d.End), d.Start.Date); });
app.MapPost("/api/appointment-centre/blocks/weekly/check", async (HttpRequest r) =>
    { var w = await AskedAs<ApptWeeklyBlockRequest>(r); return BlockChecked(r, BlockRules.TimesProblem(w.StartTime, w.EndTime), w.From.Date); });
app.MapPost("/api/appointment-centre/blocks/away", (HttpRequest r) => SaveAbsence(r, body => CancelAway(body.Deserialize<ApptClientAwayRequest>(json), r) is { } w
    ? new() { PersonId = w.ClientId, BlockReasonId = w.ReasonId, Start = w.From.Date, End = BlockRules.AwayEnd(w.To), Note = w.Note, ResidentialKind = w.ResidentialKind, HouseId = w.HouseId } : new()));
// The client's visits booked in their time away, each as BlockRules.Plan reads it on the service's clock and the roster's
// defaults (one with an outcome recorded, the client's or the shift's, is not going ahead), named in the time away's check
// (its worker, BlockRules.How, whether it is cancelled). Saved with its visits cancelled (CancelVisits; of them, those named
// in CancelKeys where it names them), each the plan cancels gets BlockRules.OutcomeOf as its outcome (the client's on a shift
// shared with others, DetailWords.SharedShift, else the shift's), the client having cancelled it for
// BlockRules.AwayOutcomeReason, kept as a recorded outcome is (above), at a new version.
IEnumerable<(string Key, ApptBookRequest B, AwayVisitPlan Plan, VisitOutcome? Had)> AwayVisits(ApptClientAwayRequest w, bool mayChange) => booked
    .Where(k => k.Value.Clients.Any(c => c.ClientId == w.ClientId) && k.Value.Start < BlockRules.AwayEnd(w.To) && k.Value.End > w.From.Date).OrderBy(k => k.Value.Start)
    .Select(k => (k.Key, k.Value, (outcomes.GetValueOrDefault((k.Key, w.ClientId)) ?? outcomes.GetValueOrDefault((k.Key, null)))?.Outcome))
    .Select(k => (k.Key, k.Value, BlockRules.Plan(k.Value.Start, DateTime.Now, RosterSettings.Defaults, true, k.Outcome is not null, k.Value.Staff.Any(x => x.WorkerId is not null), mayChange), k.Outcome));
ApptClientAwayRequest? CancelAway(ApptClientAwayRequest? w, HttpRequest r)
{
    if (w is { CancelVisits: true } && SessionOf(r) is { } s)
        foreach (var (key, b, plan, _) in AwayVisits(w, ViewerOf(s.Account).CanChange).Where(v => BlockRules.OutcomeOf(v.Plan) is not null && (w.CancelKeys?.Contains(v.Key) ?? true)).ToList())
        {
            var whose = Raldalio.Client.Appointments.DetailWords.SharedShift(DetailOf(key, b, true)) ? w.ClientId : (int?)null;
            outcomes[(key, whose)] = new() { Key = key, ClientId = whose, Outcome = BlockRules.OutcomeOf(plan)!.Value, CancelledBy = ApptCancelledBy.Client, Reason = BlockRules.AwayOutcomeReason };
            b.Version++;
        }
    return w;
}
app.MapPost("/api/appointment-centre/blocks/away/check", async (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(new ApptBlockResultDto
    {
        Visits = [.. AwayVisits(await AskedAs<ApptClientAwayRequest>(r), ViewerOf(s.Account).CanChange).Select(v => new ApptZoneVisitDto
        {
            Key = v.Key, Title = v.B.Staff.FirstOrDefault()?.WorkerId is int wk && PersonOf(wk) is { } p ? NameOf(p) : "Open shift", Start = v.B.Start, End = v.B.End,
            How = BlockRules.How(v.Plan, RosterSettings.Defaults.ChangeCutoffMinutes, v.Had), WillCancel = BlockRules.OutcomeOf(v.Plan) is not null, InsideCutoff = v.Plan == AwayVisitPlan.InsideCutoff,
        })],
    })));
// A one-day block or time away removed comes off the list it is kept in (above), so the availability no longer reads it.
app.MapPost("/api/appointment-centre/blocks/remove", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var asked = await AskedAs<ApptRemoveBlockRequest>(r);
    foreach (var blocks in new[] { "day", "away" }.Select(k => store.GetValueOrDefault($"/api/appointment-centre/blocks/{k}") as JsonArray ?? []))
        lock (blocks) foreach (var gone in blocks.Where(x => (string?)x?["key"] == asked.Key).ToList()) blocks.Remove(gone);
    return Ok(ToNode(new ApptBlockResultDto { Key = asked.Key }));
});
IEnumerable<ApptAbsenceDto> AbsencesAt(string path, int personId) =>
    (store.GetValueOrDefault(path) as JsonArray ?? []).Select(x => x.Deserialize<ApptAbsenceDto>(json)!).Where(x => x.PersonId == personId).OrderBy(x => x.Start);
app.MapGet("/api/appointment-centre/availability", (HttpRequest r, int personId) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (PersonOf(personId) is not { } p) return Fail(404, "That person was not found.");
    var change = Holds(s.Account, Permissions.AppointmentCentre.RosterChange);
    return Ok(Merge(Shape("ApptAvailabilityDto", KeptAt(r.Path.Value!)), ToNode(new
    {
        PersonId = personId, IsClient = IsClient(p), Position = IsClient(p) ? null : (string?)RoleOf(p)?["roleName"], Name = NameOf(p),
        CanChange = change, CanAsk = !change && Holds(s.Account, Permissions.AppointmentCentre.AvailabilityAsk),
        Weekly = (store.TryGetValue("/api/appointment-centre/blocks/weekly", out var kept) && kept is JsonArray blocks ? blocks.OfType<JsonObject>() : [])
            .Select(b => b.Deserialize<ApptWeeklyBlockRequest>(json)!).Where(b => b.PersonId == personId).Select(b =>
            {
                var every = BlockRules.Every(b.WeekDays, b.Interval ?? 1);
                return new ApptWeeklyBlockDto
                {
                    SeriesId = b.SeriesId ?? 0, Label = char.ToUpperInvariant(every[0]) + every[1..], ReasonId = b.ReasonId, WeekDays = b.WeekDays,
                    StartTime = b.StartTime, EndTime = b.EndTime, From = b.From, Until = b.Until, Interval = b.Interval, Note = b.Note,
                };
            }),
        Days = AbsencesAt("/api/appointment-centre/blocks/day", personId), Away = AbsencesAt("/api/appointment-centre/blocks/away", personId),
        Leave = SickOf([personId], DateTime.MinValue, DateTime.MaxValue),
    })));
});
app.MapGet("/api/forms/viewer", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(new Raldalio.Application.DTOs.Forms.FormsViewerDto
    {
        CanDesign = Holds(s.Account, Permissions.Forms.Design), CanFileAny = Holds(s.Account, Permissions.Forms.File), CanPublish = Holds(s.Account, Permissions.Forms.Publish),
        CanReadHistory = Holds(s.Account, Permissions.Forms.HistoryView), CanReadAll = Holds(s.Account, Permissions.Forms.View),
        CanSendComplaints = Holds(s.Account, Permissions.Forms.SendComplaints), CanReadSurveys = Holds(s.Account, Permissions.Forms.SendSurveys),
    })));
JsonObject? DesignOf(string key) => store.TryGetValue($"/api/forms/types/{key}", out var kept) && kept is JsonObject d ? (JsonObject)d.DeepClone() : null;
JsonNode DesignFor(JsonObject design, JsonNode account) { design["canPublish"] = Holds(account, Permissions.Forms.Publish); return design; }
app.MapGet("/api/forms/types/{key}", (HttpRequest r, string key) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : DesignOf(key) is { } design ? Ok(DesignFor(design, s.Account)) : Fail(404, "That form type was not found."));
void DropDraft(JsonObject design)
{
    design["draft"] = null;
    foreach (var gone in new[] { "draftVersion", "draftBy", "draftAt" }) design["type"]![gone] = null;
}
IResult Designed(JsonObject design, JsonNode account)
{
    design["type"]!["body"] = (design["published"] ?? design["draft"])?.DeepClone();   // the row reads the body in use, else the draft
    // A published type is filed by everyone (no narrower filers kept), but for a survey, which is sent from Surveys.
    design["type"]!["canFile"] = design["published"] is { } published && !SurveyRules.IsSurvey(published.Deserialize<FormDefinitionBody>(json)!);
    var (key, row) = ((string)design["type"]!["key"]!, design["type"]!.DeepClone());
    store[$"/api/forms/types/{key}"] = design.DeepClone();
    var list = ListAt("/api/forms/types");
    lock (list)
    {
        var at = list.Select(t => (string?)t?["key"]).ToList().IndexOf(key);
        if (at < 0) list.Add(row); else list[at] = row;
    }
    return Ok(Shape("FormSaveResultDto", new JsonObject { ["ok"] = true, ["design"] = DesignFor(design, account) }));
}
app.MapPost("/api/forms/types", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<Raldalio.Application.DTOs.Forms.CreateFormTypeRequest>(r);
    var (id, name) = (Interlocked.Increment(ref lastId), asked.Name.Trim());
    var key = System.Text.RegularExpressions.Regex.Replace(name.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
    if (key.Length == 0 || store.ContainsKey($"/api/forms/types/{key}")) key = $"{key}-{id}".TrimStart('-');
    var body = Raldalio.Core.Forms.FormStarts.Of(asked.StartingDesign ?? "", name, new Raldalio.Core.Forms.FormSettingsDef().Prefix) ?? new();
    body = body with { Settings = body.Settings with { Client = asked.Client ?? body.Settings.Client, Practice = asked.Practice } };
    if (asked.Survey is { } survey) body = body with { Settings = body.Settings with { Start = FormStart.Survey, Privacy = survey.Privacy }, Survey = new() { To = survey.To } };
    return Designed((JsonObject)ToNode(new Raldalio.Application.DTOs.Forms.FormDesignDto
    {
        Type = new() { Id = id, Key = key, Name = name, DraftVersion = 1, DraftBy = (string)s.Account["name"]!, DraftAt = DateTime.Now },
        Published = null!, Draft = body,
    })!, s.Account);
});
app.MapPut("/api/forms/types/{key}/draft", async (HttpRequest r, string key) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (DesignOf(key) is not { } design) return Fail(404, "That form type was not found.");
    var (asked, type) = (await BodyOf(r), design["type"]!);
    design["draft"] = asked?["body"]?.DeepClone();
    if (asked?["name"] is { } name) type["name"] = name.DeepClone();
    type["draftVersion"] ??= ((int?)type["publishedVersion"] ?? 0) + 1;
    (type["draftBy"], type["draftAt"]) = ((string)s.Account["name"]!, DateTime.Now);
    return Designed(design, s.Account);
});
app.MapPost("/api/forms/types/{key}/publish", (HttpRequest r, string key) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (DesignOf(key) is not { } design) return Fail(404, "That form type was not found.");
    var type = design["type"]!;
    if (design["draft"] is { } draft)
    {
        design["published"] = draft.DeepClone();
        (type["publishedVersion"], type["publishedAt"]) = (type["draftVersion"]?.DeepClone(), DateTime.Now);
        DropDraft(design);
    }
    return Designed(design, s.Account);
});
app.MapDelete("/api/forms/types/{key}/draft", (HttpRequest r, string key) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (DesignOf(key) is not { } design) return Fail(404, "That form type was not found.");
    DropDraft(design);
    return Designed(design, s.Account);
});

// Surveys: the designs offered are the published form types whose start is a survey. A send goes to the people of
// the design's audience in the organisation that its scope picks (all, those of the teams named, or those named), or
// by a link to whoever has it; it is kept as its row, with the design it sent, and read back in the list and as its
// results (the design's questions, and the answers that came back: none until one is kept).
var surveys = new ConcurrentDictionary<int, (SurveySendRowDto Row, FormDefinitionBody Body, string? Link)>();
IEnumerable<(int Id, string Name, FormDefinitionBody Body)> SurveyDesigns() =>
    (store.TryGetValue("/api/forms/types", out var kept) && kept is JsonArray rows ? rows.OfType<JsonObject>() : [])
    .Where(t => t["publishedVersion"] is not null).Select(t => ((int)t["id"]!, (string?)t["name"] ?? "", t["body"]!.Deserialize<FormDefinitionBody>(json)!))
    .Where(t => SurveyRules.IsSurvey(t.Item3));
List<SurveyPersonDto> SurveyPeople(string tenantId) => [.. People().Where(p => InOrganisation(p, tenantId)).Select(p =>
    new SurveyPersonDto(IdOf(p), NameOf(p), IsClient(p) ? SurveyAudience.Clients : SurveyAudience.Staff, (int?)p["primaryTeamId"] is int team ? [team] : []))];
app.MapGet("/api/forms/surveys", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(new SurveyListDto { CanSend = Holds(s.Account, Permissions.Forms.SendSurveys), Rows = [.. surveys.Values.Select(v => v.Row)] })));
app.MapGet("/api/forms/surveys/setup", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(new SurveySendSetupDto
    {
        Designs = [.. SurveyDesigns().Select(d => (d, SurveyRules.Clean(d.Body.Survey ?? new()))).Select(x => new SurveyDesignDto
        {
            FormTypeId = x.d.Id, Title = x.d.Name, To = x.d.Body.Survey?.To ?? default, Questions = SurveyRules.Questions(x.d.Body).Count,
            Privacy = x.d.Body.Settings.Privacy, DueDays = x.Item2.DueDays, ReminderDays = x.Item2.ReminderDays,
        })],
        Teams = [.. (store.TryGetValue("/api/teams", out var teams) && teams is JsonArray t ? t.OfType<JsonObject>() : []).Select(o => new SurveyTeamDto((int)o["id"]!, (string?)o["name"] ?? ""))],
        People = SurveyPeople(s.TenantId),
    })));
app.MapPost("/api/forms/surveys", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<SendSurveyRequest>(r);
    var (_, title, body) = SurveyDesigns().FirstOrDefault(d => d.Id == asked.FormTypeId);
    if (body is null) return Ok(ToNode(SurveyWriteResultDto.Refused("That survey is not published.")));
    var (to, link) = (body.Survey?.To ?? default, asked.Channel == SurveyChannel.Link);
    if (link && SurveyRules.LinkRefusal(body.Settings.Privacy) is { } refused) return Ok(ToNode(SurveyWriteResultDto.Refused(refused)));
    var reached = SurveyPeople(s.TenantId).Where(p => p.Kind == to).Where(p => asked.Scope switch
    {
        "people" => asked.PersonIds.Contains(p.Id),
        "teams" => asked.TeamIds.Contains(p.TeamId),
        _ => true,
    }).ToList();
    if (!link && reached.Count == 0) return Ok(ToNode(SurveyWriteResultDto.Refused($"There are no {SurveyRules.Noun(to, 2)} to send it to.")));
    var sendId = Interlocked.Increment(ref lastId);
    surveys[sendId] = (new SurveySendRowDto
    {
        Id = sendId, Reference = SurveyRules.Reference(surveys.Count + 1), Title = title, Audience = to, SentAt = DateTime.UtcNow, DueOn = asked.DueOn.Date,
        ScopeLine = link ? SurveyRules.LinkScope : asked.Scope switch
        {
            "people" => string.Join(", ", reached.Select(p => p.Name)),
            "teams" => string.Join(", ", asked.TeamIds.Select(t => (string?)(Held($"/api/teams/{t}") as JsonObject)?["name"])),
            _ => $"All {SurveyRules.Noun(to, 2)}",
        },
        Open = SurveyRules.IsOpen(null, asked.DueOn, DateTime.Today), SentTo = link ? 0 : reached.Count, Privacy = SurveyRules.PrivacyOf(asked.Channel, body.Settings.Privacy),
        SentBy = (string)s.Account["name"]!, Channel = asked.Channel,
    }, body, link ? SurveyRules.LinkUrl(FormSending.PageBase(""), SurveyRules.LinkOrganisation(null, Guid.Parse(s.TenantId)), SurveyRules.NewLinkCode()) : null);
    return Ok(ToNode(SurveyWriteResultDto.Done(sendId)));
});
app.MapGet("/api/forms/surveys/{id:int}", (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    if (!surveys.TryGetValue(id, out var sent)) return Fail(404, "That survey was not found.");
    var (questions, least) = (SurveyRules.Questions(sent.Body), SurveyRules.Clean(sent.Body.Survey ?? new()).Least);
    return Ok(ToNode(new SurveyResultsDto
    {
        Send = sent.Row, CanAct = Holds(s.Account, Permissions.Forms.SendSurveys), Least = least, Readable = SurveyRules.Readable(sent.Row.Privacy, sent.Row.Answered, least),
        Link = sent.Link, QuestionCount = questions.Count,
        Questions = [.. questions.Select(q => new SurveyQuestionResultDto
        {
            Key = q.Key, Text = q.Label, IsText = SurveyRules.IsText(q.Kind),
            Options = SurveyRules.IsText(q.Kind) ? [] : [.. SurveyRules.Options(q).Select(o => new SurveyOptionResultDto(o.Key, o.Label, 0, null))],
        })],
    }));
});

// The complaint form sent to someone without a login: its messages are the organisation's complaint design's invitation
// templates for the ways to reach them given (the design kept under Designs, else the one shipped), filled in for them,
// with a link that works for the design's days; the preview shows the link with its token cut down, as the token is
// made when it is sent. A send writes the messages to the log, where the service would send them, and makes the
// complaint's record, a draft out on its link to them.
var complaint = SystemForms.All.First(f => f.Key == SystemForms.Complaint);
(string Name, FormDefinitionBody Body) ComplaintDesign() => DesignOf(complaint.Key) is { } kept && (kept["published"] ?? kept["draft"]) is { } body
    ? ((string?)kept["type"]?["name"] ?? complaint.Name, body.Deserialize<FormDefinitionBody>(json)!) : (complaint.Name, complaint.Body);
List<PreviewMessageDto> ComplaintMessages(ComplaintInviteRequest asked, (JsonNode Account, string TenantId) s, Func<string, string> link)
{
    var body = ComplaintDesign().Body;
    var days = (body.Sending ?? new()).LinkDays;
    var values = new FormSending.Values(FormSending.FirstName(asked.Name), (string)organisations.First(o => (string?)o!["id"] == s.TenantId)!["name"]!,
        link(FormSending.LinkUrl(FormSending.PageBase(""), Guid.Parse(s.TenantId), FormSending.NewLinkToken())), "", DateTime.Now.AddDays(days), asked.Mobile,
        (string)s.Account["name"]!, days);
    return [.. FormSending.InvitationTemplates(!string.IsNullOrWhiteSpace(asked.Email), !string.IsNullOrWhiteSpace(asked.Mobile))
        .Select(key => body.Templates.FirstOrDefault(t => t.Key == key)).OfType<FormMessageTemplateDef>()
        .Select(t => new PreviewMessageDto(t.Key, t.Channel, t.Channel == "Email" ? asked.Email : asked.Mobile,
            t.Subject is null ? null! : FormSending.Render(t.Subject, values), FormSending.Render(t.Body, values), t.Approved, t.ApprovedBy))];
}
// The reads below give the viewer's rights from the account (Holds: an administrator, or the permission the client's own
// code names for the flag), laid over what is kept at their path (HeldAs: in its type), with the names of the people held.
// A client's logins: the main login and those under it, kept at the path, for the client held; the contractors offered are
// the organisation's people held as contractors, and every tick is offered. Each right is the account's right to change
// client logins (CLIENTS_LOGINS_CHANGE, as the Logins tab opens). A family member's or a contractor's login given joins
// those under the main login, and the main login made is the client's own; each answers the logins so read.
Raldalio.Application.DTOs.Access.ClientLoginsDto LoginsOf(int id, (JsonNode Account, string TenantId) s)
{
    var (logins, name, may) = (HeldAs<Raldalio.Application.DTOs.Access.ClientLoginsDto>($"/api/clients/{id}/logins"),
        PersonOf(id) is { } p ? NameOf(p) : "", Holds(s.Account, Permissions.Clients.ChangeLogins));
    (logins.ClientId, logins.ClientName, logins.ClientFirst, logins.Givable) = (id, name, name.Split(' ')[0], (uint)Raldalio.Core.People.ClientLoginTicks.All);
    (logins.CanChange, logins.CanManage, logins.CanAddContractors) = (may, may, may);
    logins.Contractors = [.. People().Where(c => InOrganisation(c, s.TenantId) && KindOf(c) == UserType.Contractor).Select(c =>
        new Raldalio.Application.DTOs.Access.ClientLoginCandidateDto { Id = IdOf(c), Name = NameOf(c), Email = (string?)c["email"], AlreadySignsIn = SignInOf(IdOf(c)) is not null })];
    return logins;
}
app.MapGet("/api/clients/{id:int}/logins", (HttpRequest r, int id) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : PersonOf(id) is null ? Fail(404, "That client was not found.") : Ok(ToNode(LoginsOf(id, s))));
app.MapPost("/api/clients/{id:int}/logins/{kind:regex(^(family|contractor|main)$)}", async (HttpRequest r, int id, string kind) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var (body, logins) = (await BodyOf(r), LoginsOf(id, s));
    var who = kind == "main" ? PersonOf(id) : kind == "contractor" ? PersonOf((int?)body?["contractorId"] ?? 0) : null;
    var ticks = (uint?)body?["ticks"] ?? (uint)Raldalio.Core.People.ClientLoginTicks.All;
    var row = new Raldalio.Application.DTOs.Access.ClientLoginRowDto
    {
        Id = Interlocked.Increment(ref lastId), PersonId = who is null ? 0 : IdOf(who), Name = who is null ? $"{body?["firstName"]} {body?["lastName"]}".Trim() : NameOf(who),
        Kind = kind == "main" ? Raldalio.Core.People.ClientLoginKind.Client : kind == "contractor" ? Raldalio.Core.People.ClientLoginKind.Contractor : Raldalio.Core.People.ClientLoginKind.Family,
        Ticks = ticks, On = true, IsClient = kind == "main", Relationship = (string?)body?["relationship"], AddsOwnHours = (bool?)body?["addsOwnHours"] ?? false, CreatedAt = DateTime.Now,
        TickLabels = kind == "contractor" ? [.. Raldalio.Core.People.ContractorLoginRules.Ticks.Where(t => ((Raldalio.Core.People.ContractorLoginTicks)ticks).HasFlag(t.Tick)).Select(t => t.Label)]
            : [.. Raldalio.Core.People.ClientLoginRules.Shown((Raldalio.Core.People.ClientLoginTicks)ticks).Select(t => t.Label)],
    };
    row.KindLabel = row.Kind.ToString();
    if (kind == "main") logins.Main = row; else logins.Under.Add(row);
    store[$"/api/clients/{id}/logins"] = ToNode(logins);
    return Ok(ToNode(new Raldalio.Application.DTOs.Access.ClientLoginMadeDto { Logins = LoginsOf(id, s), AlreadySignsIn = who is not null && SignInOf(IdOf(who)) is not null }));
});
// A reset sent on a login answers the logins so read (no code: a login given here has no sign-in of its own).
app.MapPost("/api/clients/{id:int}/logins/{login:int}/password", (HttpRequest r, int id) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(new Raldalio.Application.DTOs.Access.ClientLoginMadeDto { Logins = LoginsOf(id, s) })));

// A person's training card: what is kept at the path, with their records kept (api/training/records), the courses on the
// register (api/training/courses), the organisation's clients to name, and the viewer's rights from the account
// (USERS_CHANGE_TRAINING records and adds a course, USERS_DELETE_TRAINING deletes); a card is its own holder's to read only.
// Training recorded gives each person asked a record on the course (a new course joins the register first), at the stage
// the project's rules give a new record, finished on the date asked, else started on it.
Raldalio.Application.DTOs.Training.TrainingViewerDto TrainingViewerOf(JsonNode a) => new()
{
    CanChange = Holds(a, Permissions.Users.ChangeTraining), CanDelete = Holds(a, Permissions.Users.DeleteTraining), CanAddCourse = Holds(a, Permissions.Users.ChangeTraining),
};
IEnumerable<Raldalio.Application.DTOs.Training.TrainingRecordDto> TrainingRecordsHeld() => (store.GetValueOrDefault("/api/training/records") as JsonArray ?? [])
    .Select(x => x.Deserialize<Raldalio.Application.DTOs.Training.TrainingRecordDto>(json)!);
IEnumerable<Raldalio.Application.DTOs.Training.TrainingClientDto> TrainingClientsOf(string tenantId) => People().Where(p => InOrganisation(p, tenantId) && IsClient(p))
    .Select(p => new Raldalio.Application.DTOs.Training.TrainingClientDto { UserId = IdOf(p), Name = NameOf(p) });
app.MapGet("/api/training/person/{id:int}", (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var card = KeptAs<Raldalio.Application.DTOs.Training.TrainingPersonCardDto>(r);
    (card.IsOwn, card.Viewer) = (id == (int)s.Account["userId"]!, TrainingViewerOf(s.Account));
    card.Records.AddRange(TrainingRecordsHeld().Where(x => x.UserId == id));
    card.Courses.AddRange(HeldAs<Raldalio.Application.DTOs.Training.TrainingCoursesDto>("/api/training/courses").Courses);
    card.Clients.AddRange(TrainingClientsOf(s.TenantId));
    return Ok(ToNode(card));
});
// The training list: a row for each of the organisation's staff held (StaffOf), with the records kept for them, and the
// register's courses, the clients and the viewer's rights as a card reads them.
app.MapGet("/api/training", (HttpRequest r) => Viewed(r, "TrainingCentreDto", (a, tenant) =>
{
    var staff = StaffOf(tenant).Select(p => (Match: MatchOf(p), Position: (string?)RoleOf(p)?["roleName"])).ToList();
    return new
    {
        Viewer = TrainingViewerOf(a), Courses = HeldAs<Raldalio.Application.DTOs.Training.TrainingCoursesDto>("/api/training/courses").Courses,
        People = staff.Select(p => new Raldalio.Application.DTOs.Training.TrainingPersonDto { UserId = p.Match.UserId, Name = p.Match.Name, Initials = p.Match.Initials, Position = p.Position }),
        Records = TrainingRecordsHeld().Where(x => staff.Any(p => p.Match.UserId == x.UserId)), Clients = TrainingClientsOf(tenant),
    };
}));
app.MapPost("/api/training/records", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var asked = await AskedAs<Raldalio.Application.DTOs.Training.RecordTrainingRequest>(r);
    var register = HeldAs<Raldalio.Application.DTOs.Training.TrainingCoursesDto>("/api/training/courses");
    var course = register.Courses.FirstOrDefault(c => c.Id == asked.CourseId);
    if (asked.NewCourse is { } made)
    {
        register.Courses.Add(course = new()
        {
            Id = Interlocked.Increment(ref lastId), Name = made.Name.Trim(), Provider = made.Provider, Type = made.Type, Level = made.Level,
            ValidMonths = made.ValidMonths, WithClient = made.WithClient, RequiredForPositionIds = made.RequiredForPositionIds,
        });
        store["/api/training/courses"] = ToNode(register);
    }
    if (course is null) return Ok(ToNode(Raldalio.Application.DTOs.Training.TrainingWriteResultDto.Refused("That course is not on the register.")));
    var (done, kept, day) = (Raldalio.Application.DTOs.Training.TrainingWriteResultDto.Done(), ListAt("/api/training/records"), asked.Date.Date);
    foreach (var who in asked.UserIds.Select(PersonOf).OfType<JsonObject>())
    {
        var (person, client) = (MatchOf(who), asked.ClientIds.TryGetValue(IdOf(who), out var c) ? PersonOf(c) : null);
        var record = new Raldalio.Application.DTOs.Training.TrainingRecordDto
        {
            Id = Interlocked.Increment(ref lastId), UserId = person.UserId, PersonName = person.Name, Initials = person.Initials, Position = (string?)RoleOf(who)?["roleName"],
            CourseId = course.Id, CourseName = course.Name, Provider = course.Provider, Type = course.Type, Level = course.Level,
            Stage = (Raldalio.Application.DTOs.Training.TrainingStage)Raldalio.Core.Training.TrainingRules.NewStage(asked.Finished),
            StartedOn = asked.Finished ? null : day, FinishedOn = asked.Finished ? day : null,
            ExpiresOn = asked.Finished && course.ValidMonths is int months ? day.AddMonths(months) : null,
            ClientId = client is null ? null : IdOf(client), ClientName = client is null ? null : NameOf(client),
        };
        lock (kept) kept.Add(ToNode(record));
        done.Records.Add(new() { UserId = person.UserId, RecordId = record.Id });
    }
    return Ok(ToNode(done));
});

// A person's notes: what is kept at the path, with whether the viewer may add one (a client's by CLIENTS_NOTES_CHANGE, a staff
// member's by STAFF_NOTES_EDIT) and may change each (NoteTierRules: its author, or an administrator). A note added is the
// viewer's, dated now, in the category and tier it names of those kept there (none named: the first tier), first in the list;
// the categories are the organisation's own (its records, in the accounts file) where none are kept at the path.
Raldalio.Application.DTOs.Notes.PersonNotesDto NotesHeld(HttpRequest r, string tenantId)
{
    var notes = KeptAs<Raldalio.Application.DTOs.Notes.PersonNotesDto>(r);
    if (notes.Categories.Count == 0)
        notes.Categories = organisations.First(o => (string?)o!["id"] == tenantId)!["noteCategories"]?.Deserialize<List<Raldalio.Application.DTOs.Notes.NoteCategoryOptionDto>>(json) ?? [];
    return notes;
}
app.MapGet("/api/users/{id:int}/notes", (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var notes = NotesHeld(r, s.TenantId);
    (notes.CanAdd, notes.Total) = (Holds(s.Account, PersonOf(id) is { } p && IsClient(p) ? Permissions.Clients.ChangeNotes : Permissions.Users.EditStaffNotes), notes.Notes.Count);
    foreach (var note in notes.Notes) note.CanChange = NoteTierRules.CanChange(note.AuthorId == (int)s.Account["userId"]!, (bool?)s.Account["isSuperAdmin"] == true);
    return Ok(ToNode(notes));
});
app.MapPost("/api/users/{id:int}/notes", async (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<Raldalio.Application.DTOs.Notes.SavePersonNoteRequest>(r);
    var notes = NotesHeld(r, s.TenantId);
    var tier = notes.WritableTiers.FirstOrDefault(t => t.Id == asked.NoteTierId) ?? notes.WritableTiers.FirstOrDefault();
    var added = new Raldalio.Application.DTOs.Notes.PersonNoteDto
    {
        Id = Interlocked.Increment(ref lastId), AuthorId = (int)s.Account["userId"]!, AuthorName = (string)s.Account["name"]!, Date = DateTime.Now, CanChange = true,
        Title = asked.Title.Trim(), Body = asked.Body, CategoryId = asked.CategoryId, CategoryName = notes.Categories.FirstOrDefault(c => c.Id == asked.CategoryId)?.Name ?? "",
        TierId = tier?.Id ?? 0, TierName = tier?.Name ?? "", IsWidest = tier is null || tier.Rank == NoteTierRules.WidestRank,
    };
    notes.Notes.Insert(0, added);
    store[r.Path.Value!] = ToNode(notes);
    return Ok(ToNode(added));
});
// A note deleted goes from the list kept at the path, where the viewer may change it.
app.MapDelete("/api/users/{id:int}/notes/{note:int}", (HttpRequest r, int id, int note) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var notes = HeldAs<Raldalio.Application.DTOs.Notes.PersonNotesDto>($"/api/users/{id}/notes");
    if (notes.Notes.FirstOrDefault(n => n.Id == note) is not { } gone) return Fail(404, "That note was not found.");
    if (!NoteTierRules.CanChange(gone.AuthorId == (int)s.Account["userId"]!, (bool?)s.Account["isSuperAdmin"] == true)) return Fail(403, "Only its author or an administrator can delete that note.");
    notes.Notes.Remove(gone);
    store[$"/api/users/{id}/notes"] = ToNode(notes);
    return Ok(null);
});

// Leave cover: the asks kept on the board (api/leave-cover), those the viewer is in unless they may see all. An account that
// may change leave cover (LEAVE_COVER_CHANGE) asks, also for others, and sees every ask; one who leads a team held asks for
// their own. The ask's options are the teams held that the manager asked for (else the viewer) leads, and the organisation's
// other staff held to cover; an ask keeps one cover asked of the person chosen for each team, and answers the board.
IEnumerable<JsonObject> TeamsHeld() => (store.GetValueOrDefault("/api/teams") as JsonArray ?? []).OfType<JsonObject>()
    .Select(t => store.GetValueOrDefault($"/api/teams/{t["id"]}") is JsonObject edit ? (JsonObject)Merge(t, edit)! : t);
bool Leads(int userId) => TeamsHeld().Any(t => (int?)t["teamLeaderId"] == userId);
Raldalio.Application.DTOs.Teams.LeaveCoverBoardDto BoardOf(JsonNode a)
{
    var (board, me, may) = (HeldAs<Raldalio.Application.DTOs.Teams.LeaveCoverBoardDto>("/api/leave-cover"), (int)a["userId"]!, Holds(a, Permissions.LeaveCover.Change));
    return board with
    {
        Today = DateTime.Today, ViewerUserId = me, CanAsk = may || Leads(me), CanAskForOthers = may, SeesAll = may,
        Covers = [.. board.Covers.Where(c => may || c.ManagerUserId == me || c.CoverUserId == me)],
    };
}
app.MapGet("/api/leave-cover", (HttpRequest r) => SessionOf(r) is not { } s ? Fail(401, "Signed out") : Ok(ToNode(BoardOf(s.Account))));
app.MapGet("/api/leave-cover/ask/options", (HttpRequest r, int? managerUserId) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var manager = managerUserId ?? (int)s.Account["userId"]!;
    var staff = StaffOf(s.TenantId).OrderBy(NameOf).ToList();
    Raldalio.Application.DTOs.Teams.LeaveCoverPersonDto Person(JsonObject p, int rank) => new() { UserId = IdOf(p), Name = NameOf(p), Role = (string?)RoleOf(p)?["roleName"]!, Rank = rank };
    return Ok(ToNode(new Raldalio.Application.DTOs.Teams.LeaveCoverAskOptionsDto
    {
        ManagerUserId = manager, ManagerName = PersonOf(manager) is { } m ? NameOf(m) : "",
        Managers = Holds(s.Account, Permissions.LeaveCover.Change) ? [.. staff.Where(p => Leads(IdOf(p))).Select(Person)] : [],
        Teams = [.. TeamsHeld().Where(t => (int?)t["teamLeaderId"] == manager).Select(t => new Raldalio.Application.DTOs.Teams.LeaveCoverTeamOptionDto { TeamId = (int)t["id"]!, Name = (string?)t["name"] ?? "" })],
        Coverers = [.. staff.Where(p => IdOf(p) != manager).Select(Person)],
    }));
});
app.MapPost("/api/leave-cover/ask", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<Raldalio.Application.DTOs.Teams.LeaveCoverAskRequest>(r);
    var (board, manager) = (HeldAs<Raldalio.Application.DTOs.Teams.LeaveCoverBoardDto>("/api/leave-cover"), PersonOf(asked.ManagerUserId));
    foreach (var (team, cover) in asked.Teams.Select(t => (TeamsHeld().FirstOrDefault(x => (int?)x["id"] == t.TeamId), PersonOf(t.CoverUserId))))
        if (team is not null && cover is not null)
            board.Covers.Add(new()
            {
                Id = Interlocked.Increment(ref lastId), AskId = Guid.NewGuid(), TeamId = (int)team["id"]!, TeamName = (string?)team["name"] ?? "",
                ManagerUserId = asked.ManagerUserId, ManagerName = manager is null ? "" : NameOf(manager), CoverUserId = IdOf(cover), CoverName = NameOf(cover),
                CoverRole = (string?)RoleOf(cover)?["roleName"], FromDate = asked.FromDate.Date, ToDate = asked.ToDate.Date, LastDay = asked.ToDate.Date,
                AskedByUserId = (int)s.Account["userId"]!, AskedByName = (string)s.Account["name"]!, AskedAt = DateTime.UtcNow, State = LeaveCoverState.Asked,
                Running = asked.FromDate.Date <= DateTime.Today,
            });
    store["/api/leave-cover"] = ToNode(board);
    return Ok(ToNode(BoardOf(s.Account)));
});

// The teams' hierarchy: the teams held (above), those under no team at its root and the teams directly under one as its
// children, each as its column reads it, with its leader's name and how many teams sit directly under it.
JsonNode? ColumnOf(JsonObject t)
{
    var item = (JsonObject)Shape("TeamColumnItemDto", t)!;
    item["teamLeaderName"] = (int?)t["teamLeaderId"] is int leader && PersonOf(leader) is { } p ? NameOf(p) : null;
    item["childTeamCount"] = TeamsHeld().Count(c => (int?)c["parentTeamId"] == (int?)t["id"]);
    return item;
}
// A team created is kept in the list of teams, as any item added is, active, with when it was created.
app.MapPost("/api/teams", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var team = await BodyOf(r) as JsonObject ?? new JsonObject();
    (team["id"], team["createdAt"], team["isActive"]) = (Interlocked.Increment(ref lastId), DateTime.Now, true);
    var teams = ListAt("/api/teams");
    lock (teams) teams.Add(team);
    return Ok(team["id"]!.DeepClone());
});
app.MapGet("/api/teams/root", (HttpRequest r) => SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(new JsonArray([.. TeamsHeld().Where(t => (int?)t["parentTeamId"] is null).Select(ColumnOf)])));
app.MapGet("/api/teams/{id:int}/children", (HttpRequest r, int id) => SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(new JsonArray([.. TeamsHeld().Where(t => (int?)t["parentTeamId"] == id).Select(ColumnOf)])));

// A team's members: kept as a list at its path (api/teams/{id}/members), each by its userId, as one added alone is; the
// batch adds the people held asked for and takes off those asked. A team's people are its leader and its members held;
// the team read by its id is the team held in its detail's type, with its leader named as in its column (above), its
// parent's name from the teams held, its people (each with the teams held they are in) and the teams directly under it;
// the people who could be added are the organisation's other staff held.
IEnumerable<int> TeamPeopleOf(JsonObject t) => (store.GetValueOrDefault($"/api/teams/{t["id"]}/members") as JsonArray ?? [])
    .Select(m => (int?)m?["userId"]).Prepend((int?)t["teamLeaderId"]).OfType<int>().Distinct();
Raldalio.Application.DTOs.Teams.TeamMemberDto MemberOf(JsonObject p, int? leader)
{
    List<int> teams = [.. TeamsHeld().Where(t => TeamPeopleOf(t).Contains(IdOf(p))).Select(t => (int)t["id"]!)];
    return new() { UserId = IdOf(p), Name = NameOf(p), Email = (string?)p["email"], RoleName = (string?)RoleOf(p)?["roleName"], IsTeamLeader = IdOf(p) == leader, TeamIds = teams, TeamCount = teams.Count };
}
app.MapGet("/api/teams/{id:int}", (HttpRequest r, int id) => SessionOf(r) is null ? Fail(401, "Signed out")
    : TeamsHeld().FirstOrDefault(t => (int?)t["id"] == id) is not { } team ? Fail(404, "That team was not found.")
    : Ok(Merge(Shape("TeamDetailDto", team), new JsonObject
    {
        ["teamLeaderName"] = ColumnOf(team)?["teamLeaderName"]?.DeepClone(),
        ["parentTeamName"] = TeamsHeld().FirstOrDefault(t => (int?)t["id"] == (int?)team["parentTeamId"])?["name"]?.DeepClone(),
        ["members"] = ToNode(TeamPeopleOf(team).Select(PersonOf).OfType<JsonObject>().Select(m => MemberOf(m, (int?)team["teamLeaderId"])).ToList()),
        ["childTeams"] = new JsonArray([.. TeamsHeld().Where(t => (int?)t["parentTeamId"] == id).Select(t => Shape("TeamListDto", t))]),
    })));
app.MapGet("/api/teams/{id:int}/available-users", (HttpRequest r, int id) => SessionOf(r) is not { } s ? Fail(401, "Signed out")
    : Ok(ToNode(StaffOf(s.TenantId).Where(p => TeamsHeld().FirstOrDefault(t => (int?)t["id"] == id) is not { } team || !TeamPeopleOf(team).Contains(IdOf(p)))
        .Select(p => MemberOf(p, null)).ToList())));
app.MapPost("/api/teams/{id:int}/members/batch", async (HttpRequest r, int id) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var (asked, members) = (await AskedAs<Raldalio.Application.DTOs.Teams.BatchUpdateMembersRequest>(r), ListAt($"/api/teams/{id}/members"));
    lock (members)
    {
        foreach (var gone in members.Where(m => asked.MembersToRemove.Contains((int?)m?["userId"] ?? 0)).ToList()) members.Remove(gone);
        foreach (var added in asked.MembersToAdd.Where(u => PersonOf(u) is not null && !members.Any(m => (int?)m?["userId"] == u)))
            members.Add(new JsonObject { ["id"] = added, ["userId"] = added, ["teamId"] = id });
    }
    return Ok(ToNode(new Raldalio.Application.DTOs.Teams.BatchUpdateMembersResult()));
});

// A meeting's people: those chosen, kept at the path, on the meeting kept, counted by where they stand; the viewer chooses
// them where the account may run meetings (MEETINGS_RUN) and puts them on the roster where it may change the roster
// (APPOINTMENTS_ROSTER_CHANGE). A staff member chosen is clear unless a shift booked for them falls in the meeting's time (one
// to call about); placing the clear people (or those named) books each a shift of the Meeting type in the meeting's time.
Raldalio.Application.DTOs.Meetings.MeetingRosterDto RosterOf(int id, JsonNode a)
{
    var roster = Shape("MeetingRosterDto", Merge(Held($"/api/meetings/{id}"), store.GetValueOrDefault($"/api/meetings/{id}/roster")))!
        .Deserialize<Raldalio.Application.DTOs.Meetings.MeetingRosterDto>(json)!;
    int Count(Raldalio.Application.DTOs.Meetings.MeetingPersonState state) => roster.People.Count(p => p.State == state);
    (roster.MeetingId, roster.CanChoose, roster.CanChangeRosters) = (id, Holds(a, Permissions.Meetings.Run), Holds(a, Permissions.AppointmentCentre.RosterChange));
    (roster.PeopleInAll, roster.ClearInAll, roster.ToCallInAll, roster.OnRosterInAll) = (roster.People.Count, Count(Raldalio.Application.DTOs.Meetings.MeetingPersonState.Clear),
        Count(Raldalio.Application.DTOs.Meetings.MeetingPersonState.ToCall), Count(Raldalio.Application.DTOs.Meetings.MeetingPersonState.OnRoster));
    return roster;
}
IResult Rostered(int id, JsonNode a, List<Raldalio.Application.DTOs.Meetings.MeetingPersonDto> people, int count)
{
    store[$"/api/meetings/{id}/roster"] = new JsonObject { ["people"] = ToNode(people) };
    return Ok(ToNode(new Raldalio.Application.DTOs.Meetings.MeetingRosterResultDto { Roster = RosterOf(id, a), Count = count }));
}
app.MapGet("/api/meetings/{id:int}/roster", (HttpRequest r, int id) => SessionOf(r) is not { } s ? Fail(401, "Signed out") : Ok(ToNode(RosterOf(id, s.Account))));
app.MapPost("/api/meetings/{id:int}/roster/people", async (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<Raldalio.Application.DTOs.Meetings.MeetingPeopleRequest>(r);
    var roster = RosterOf(id, s.Account);
    var added = asked.AddUserIds.Where(u => roster.People.All(p => p.UserId != u)).Select(PersonOf).OfType<JsonObject>().Where(p => !IsClient(p))
        .Select(p => new Raldalio.Application.DTOs.Meetings.MeetingPersonDto
        {
            UserId = IdOf(p), Name = NameOf(p), Position = (string?)RoleOf(p)?["roleName"],
            InTheWay = booked.Values.Count(b => b.Start < roster.EndsAt && roster.StartsAt < b.End && b.Staff.Any(w => w.WorkerId == IdOf(p))),
        }).ToList();
    foreach (var p in added) p.State = p.InTheWay > 0 ? Raldalio.Application.DTOs.Meetings.MeetingPersonState.ToCall : Raldalio.Application.DTOs.Meetings.MeetingPersonState.Clear;
    return Rostered(id, s.Account, [.. roster.People.Where(p => !asked.RemoveUserIds.Contains(p.UserId)), .. added], added.Count);
});
app.MapPost("/api/meetings/{id:int}/roster/place", async (HttpRequest r, int id) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var only = (await BodyOf(r))?["userIds"]?.Deserialize<List<int>>(json);
    var (roster, kind) = (RosterOf(id, s.Account), (store.GetValueOrDefault("/api/appointment-centre/settings/types") as JsonArray ?? [])
        .FirstOrDefault(t => t?["category"]?.Deserialize<WorkCategory>(json) == WorkCategory.Meeting)?["id"]);
    if (kind is null || roster.EndsAt <= roster.StartsAt)
        return Ok(ToNode(new Raldalio.Application.DTOs.Meetings.MeetingRosterResultDto { Roster = roster, Problem = kind is null ? "There is no Meeting shift type." : "The meeting has no end time." }));
    var placed = roster.People.Where(p => (p.State is Raldalio.Application.DTOs.Meetings.MeetingPersonState.Clear or Raldalio.Application.DTOs.Meetings.MeetingPersonState.Covered) && (only is null || only.Contains(p.UserId))).ToList();
    foreach (var p in placed)
    {
        var key = $"s{Interlocked.Increment(ref lastId)}";
        booked[key] = new ApptBookRequest { Key = key, Version = 1, KindId = (int)kind, Start = roster.StartsAt, End = roster.EndsAt, Staff = [new() { WorkerId = p.UserId, Role = BookingRole.Lead }] };
        p.State = Raldalio.Application.DTOs.Meetings.MeetingPersonState.OnRoster;
    }
    return Rostered(id, s.Account, roster.People, placed.Count);
});

app.MapPost("/api/forms/sending/complaint/preview", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ComplaintInviteRequest>(r);
    var messages = ComplaintMessages(asked, s, FormSending.MaskLink);
    return Ok(ToNode(new InvitePreviewDto
    {
        CanSend = messages.Count > 0, Messages = messages,
        To = string.Join(" · ", new[] { asked.Name, asked.Email, asked.Mobile }.Where(w => !string.IsNullOrWhiteSpace(w))),
    }));
});
app.MapPost("/api/forms/sending/complaint", async (HttpRequest r) =>
{
    if (SessionOf(r) is not { } s) return Fail(401, "Signed out");
    var asked = await AskedAs<ComplaintInviteRequest>(r);
    foreach (var m in ComplaintMessages(asked, s, link => link))
        Console.WriteLine($"Complaint form for {asked.Name}, by {m.Channel.ToLowerInvariant()} to {m.To}: {m.Subject}\n{m.Body}");
    var (id, invitationId, design, now, by) = (Interlocked.Increment(ref lastId), Interlocked.Increment(ref lastId), ComplaintDesign(), DateTime.Now, (string)s.Account["name"]!);
    var row = new FormListRowDto
    {
        Id = id, Reference = $"{design.Body.Settings.Prefix}-{id:D4}", TypeKey = complaint.Key, TypeName = design.Name, AuthorId = (int)s.Account["userId"]!, AuthorName = by,
        ClientId = asked.ClientUserId, ClientName = asked.ClientUserId is int c && PersonOf(c) is { } client ? NameOf(client) : null, SentToName = asked.Name,
        State = FormRecordState.Draft, Status = FormSending.Word(FormSending.InvitationState.Sent), WaitingOn = asked.Name, WaitingSince = now, ModifiedAt = now, IsMine = true,
    };
    var list = ListAt("/api/forms");
    lock (list) list.Add(ToNode(row));
    // A form out on a link is a draft with the link it went out on, until it comes back.
    store[$"/api/forms/{id}"] = ToNode(new FormRecordDto
    {
        Row = row, Body = design.Body, Timeline = [new(now, by, $"sent it to {asked.Name}", "", "")],
        SentLink = new(invitationId, asked.Name, row.Status, now.AddDays((design.Body.Sending ?? new()).LinkDays), CanSendAgain: false, CanRevoke: false),
    });
    return Ok(ToNode(new InviteResultDto
    {
        Ok = true, Row = new NewStaffRowDto
        {
            InvitationId = invitationId, FormRecordId = id, Name = asked.Name, Position = "", State = row.Status, CreatedAt = now, CreatedBy = by,
            Email = asked.Email, Mobile = asked.Mobile,
        },
    }));
});

// Faults and failures: the issues of the days asked, the platform's crash queue across the organisations, this
// server's speed, request and slow-query readings of the days asked, stalls and writes, and the apps' screen loads,
// freezes and lag, editor trails, feedback opens, friction, sittings and connections of the days asked (ready) are what
// was kept at their path, else none; the server now is what the stand-in reads of itself (its machine, build and
// start), with no database, nothing timed or rolled up, and nothing wrong.
IResult KeptOr(HttpRequest r, object none) => SessionOf(r) is null ? Fail(401, "Signed out")
    : Ok(store.TryGetValue(r.Path.Value!.TrimEnd('/'), out var kept) ? kept?.DeepClone() : ToNode(none));
app.MapGet("/api/faults/issues", (HttpRequest r, int days) => KeptOr(r, Raldalio.Application.DTOs.Management.FaultIssueQueue.Empty(days)));
app.MapGet("/api/platform/crash-queue", (HttpRequest r) => KeptOr(r, new Raldalio.Application.DTOs.Management.PlatformCrashQueue([], organisations.Count, [], false)));
app.MapGet("/api/faults/now", (HttpRequest r) =>
{
    var (up, build) = (started.ToUniversalTime(), typeof(Program).Assembly.GetName().Version!.ToString());
    return SessionOf(r) is null ? Fail(401, "Signed out") : Ok(ToNode(new Raldalio.Application.DTOs.Management.NowReading(Environment.MachineName,
        DateTime.UtcNow, up, false, new(0, null, 0), new(0, null, null), new(0, null, null), new(up, default, null, build), [], [],
        new(app.Environment.EnvironmentName, build, null, false, 0, 0, 0, default, 0), 0)));
});
app.MapGet("/api/faults/speed", (HttpRequest r, int days) => KeptOr(r, Raldalio.Application.DTOs.Management.SpeedReading.Empty(days)));
app.MapGet("/api/faults/requests", (HttpRequest r, int days) => KeptOr(r, new Raldalio.Application.DTOs.Management.RequestSpeedReading(Environment.MachineName, days, [])));
app.MapGet("/api/faults/queries", (HttpRequest r, int days) => KeptOr(r, new Raldalio.Application.DTOs.Management.SlowQueryReading(Environment.MachineName, days, 0, 0, [])));
app.MapGet("/api/faults/stalls", (HttpRequest r) => KeptOr(r, new Raldalio.Application.DTOs.Management.StallQueue(Environment.MachineName, default, [])));
app.MapGet("/api/faults/writes", (HttpRequest r) => KeptOr(r, new Raldalio.Application.DTOs.Management.WritesReading(null, 0, null, null, null, 0, 0, [], [], [], [])));
app.MapGet("/api/faults/screen-loads", (HttpRequest r, int days) => KeptOr(r, new Raldalio.Application.DTOs.Management.ScreenLoadReading(days, true, [], 0, null)));
app.MapGet("/api/faults/responsiveness", (HttpRequest r, int days) => KeptOr(r, new Raldalio.Application.DTOs.Management.ScreenLagReading(days, true, [], 0, null)));
app.MapGet("/api/faults/editor-trails", (HttpRequest r, int days) => KeptOr(r, new Raldalio.Application.DTOs.Management.EditorTrailReading(days, true, [], 0, null)));
app.MapGet("/api/faults/feedback-opens", (HttpRequest r, int days) => KeptOr(r, new Raldalio.Application.DTOs.Management.FeedbackOpenReading(days, true, [], 0, null)));
app.MapGet("/api/faults/ui-signals", (HttpRequest r, int days) => KeptOr(r, new Raldalio.Application.DTOs.Management.UiSignalReading(days, true, [], [], 0, null)));
app.MapGet("/api/faults/sitting-health", (HttpRequest r, int days) => KeptOr(r, new Raldalio.Application.DTOs.Management.SittingHealthReading(days, true, [], 0, null)));
app.MapGet("/api/faults/connections", (HttpRequest r, int days) => KeptOr(r, new Raldalio.Application.DTOs.Management.ConnectionReading(days, true, [], 0, null)));

// Every other path: the store.
app.Map("/api/{**rest}", async (HttpRequest r) =>
{
    if (SessionOf(r) is null) return Fail(401, "Signed out");
    var path = r.Path.Value!.TrimEnd('/');
    var bareEmpty = BareEmpty(path);
    IResult Answer(JsonNode? body) => bareEmpty is null ? Ok(body) : Results.Json(body, json);
    var body = await BodyOf(r);
    var write = r.Method == "GET" ? null : WriteOf(r.Method, path);
    // What the caller reads back from a write, from what was kept.
    IResult Written(JsonNode? kept) => write?.Kind switch
    {
        // A write that made nothing new reads back the id it names, else none (0).
        "id" => Answer(kept?["id"]?.DeepClone() ?? (int.TryParse(path[(path.LastIndexOf('/') + 1)..], out var named) ? named : 0)),
        "yes" => Answer(true),
        "list" => Answer(kept as JsonArray is { } a ? a.DeepClone() : store.TryGetValue(path, out var l) && l is JsonArray la ? la.DeepClone() : new JsonArray()),
        "record" => Answer(Shape(write?.Type, kept)),
        _ => Answer(kept?.DeepClone()),
    };
    switch (r.Method)
    {
        case "GET":
            // A paged read (?page=&pageSize=) answers one page of the list kept at its path.
            if (int.TryParse(r.Query["page"], out var page) && int.TryParse(r.Query["pageSize"], out var size) && page > 0 && size > 0)
            {
                var all = store.TryGetValue(path, out var at) && at is JsonArray rows ? rows.ToList() : [];
                // A read narrowed to some sources (crash reports) keeps the items from those.
                if (r.Query["sources"].ToString() is { Length: > 0 } sources)
                    all = all.Where(i => sources.Split(',').Contains((string?)i?["source"], StringComparer.OrdinalIgnoreCase)).ToList();
                // A route shapes.txt lists as a list reads the page itself, bare of its count.
                if (ShapeOf(path) == true) return Answer(new JsonArray(all.Skip((page - 1) * size).Take(size).Select(i => i?.DeepClone()).ToArray()));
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
            // A record whose lists were written on the paths below it (clients/5/taxis/accounts) reads them as its fields.
            var below = ListsBelow(path).ToList();
            if (below.Count > 0 && bareEmpty is null && !LooksLikeList(path))
                return Answer(new JsonObject(below));
            if (bareEmpty == "") return Results.NoContent();
            return Answer(bareEmpty is not null ? JsonNode.Parse(bareEmpty) : LooksLikeList(path) ? new JsonArray() : new JsonObject());
        case "DELETE":
            // Gone from its path and from the list it stands in, named there by its id or key (a form type).
            store.TryRemove(path, out _);
            var end = path.LastIndexOf('/');
            if (end > 0 && store.TryGetValue(path[..end], out var from) && from is JsonArray fromList)
                lock (fromList) foreach (var gone in fromList.Where(i => i is JsonObject o && (o["id"]?.ToString() == path[(end + 1)..] || (string?)o["key"] == path[(end + 1)..])).ToList()) fromList.Remove(gone);
            return write?.Kind == "list" && end > 0 && store.TryGetValue(path[..end], out var left) ? Answer(left?.DeepClone()) : Written(null);
        case "PUT":
        case "PATCH":
            // An item listed in the record above it (a consent changed) is changed there.
            if (ListedIn(path) is ({ } inList, { } inItem))
            {
                var changed = write?.Kind == "record" ? Shape(write?.Type, Merge(inItem, body)) : Merge(inItem, body);
                inList[inList.IndexOf(inItem)] = changed;
                return Written(changed);
            }
            // A record read back is the request laid over what was there, kept in the answer's type; a record
            // put where a list is kept or read (pay rates) is answered, and the list stays.
            var put = write?.Kind == "record" ? Shape(write?.Type, Merge(Held(path), body)) : body?.DeepClone();
            if (!(body is not JsonArray && (store.TryGetValue(path, out var was) && was is JsonArray || write?.Kind == "record" && LooksLikeList(path)))) store[path] = put;
            return Written(put);
        default: // POST: an item added to the list kept at a list's path, else the object kept there
            if (!LooksLikeList(path) && write?.Kind != "id" || body is JsonArray)
            {
                // An action on an item listed in the record above it (a consent withdrawn) is laid over the item.
                if (ListedIn(path) is ({ } actedIn, { } acted) && body is JsonObject)
                {
                    var laid = Merge(acted, body);
                    actedIn[actedIn.IndexOf(acted)] = laid;
                    return Written(laid);
                }
                // A record written where the path reads a record that lists its type (a client's consents) joins that list.
                if (ReadTypeOf(path) is { } read && types.TryGetValue(read, out var readType) && body is JsonObject item && readType.GetProperties()
                    .FirstOrDefault(m => m.PropertyType.IsGenericType && m.PropertyType.GetGenericArguments()[0].Name == write?.Type) is { } listed)
                {
                    var record = (JsonObject)Shape(read, store.TryGetValue(path, out var held) ? held : null)!;
                    var joined = (JsonObject)Shape(write?.Type, item)!;
                    joined["id"] = Interlocked.Increment(ref lastId);
                    record[json.PropertyNamingPolicy!.ConvertName(listed.Name)]!.AsArray().Add(joined);
                    store[path] = record;
                    return Written(joined);
                }
                // What the path reads stays readable: in its type, where shapes.txt names it (a house's notes).
                store[path] = Shape(ReadTypeOf(path), write?.Kind == "record" ? Merge(Held(path), body) : body);
                return Written(store[path]);
            }
            var added = body as JsonObject ?? new JsonObject();
            // A taxi account set up with a new company sets the company up too, and names it.
            if (added["newCompany"] is JsonObject company && path.EndsWith("/taxis/accounts", StringComparison.OrdinalIgnoreCase))
            {
                var setUp = (JsonObject)company.DeepClone();
                (setUp["id"], setUp["isActive"]) = (Interlocked.Increment(ref lastId), true);
                var companies = ListAt("/api/taxis/companies");
                lock (companies) companies.Add(setUp);
                (added["companyId"], added["companyName"], added["companyPhone"], added["companyAccountNumber"])
                    = (setUp["id"]!.DeepClone(), company["name"]?.DeepClone(), company["phone"]?.DeepClone(), company["accountNumber"]?.DeepClone());
            }
            // A payment arrangement added names its payee (the person held under the contractorId sent, else the new payee
            // sent: a company or bureau by its name, a person by theirs) and its purpose.
            if (path.StartsWith("/api/paymentarrangements/client/", StringComparison.OrdinalIgnoreCase))
                (added["name"], added["purposeDisplay"]) = ((int?)added["contractorId"] is int payee && PersonOf(payee) is { } paid ? NameOf(paid)
                    : added["newPayee"] is JsonObject made ? (string?)made["companyName"] ?? $"{made["firstName"]} {made["lastName"]}".Trim()
                    : added["name"]?.DeepClone(),
                    Raldalio.Application.DTOs.Services.FundingPurposeText.Label(added["fundingPurpose"]?.Deserialize<FundingPurpose>(json) ?? default));
            // A new item gets a new id (one sent as null or 0 names none); one sent with an id already listed replaces it.
            if (added["id"]?.ToString() is null or "0") added["id"] = write?.Type == "Guid" ? (JsonNode)Guid.NewGuid().ToString() : Interlocked.Increment(ref lastId);
            var kept2 = ListAt(path);
            // An item is kept in the type its list reads where shapes.txt names it (a taxi booking), else in the
            // record type its write reads back, so the list reads it whole.
            var asKept = Shape(ReadTypeOf(path) ?? (write?.Kind == "record" ? write?.Type : null), added)!;
            lock (kept2)
            {
                foreach (var same in kept2.Where(i => i?["id"]?.ToString() == added["id"]!.ToString()).ToList()) kept2.Remove(same);
                kept2.Add(asKept.DeepClone());
            }
            // A record answer names the new record by its id where it has a member for that: NewRecordId, or one
            // named for the list it joins (a new mail thread's ThreadId, a reply's MessageId).
            var noun = path[(path.LastIndexOf('/') + 1)..].TrimEnd('s');
            return Written(write?.Kind == "record" ? Merge(asKept, new JsonObject { ["newRecordId"] = added["id"]!.DeepClone(), [noun + "Id"] = added["id"]!.DeepClone() }) : asKept);
    }
});

app.Run();

// The line of shapes.txt for a route; null where it does not list it.
(bool List, string[] Segments, string? Type)? ShapeLineOf(string path)
{
    var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
    foreach (var line in shapes)
        if (Matches(line.Segments, segments)) return line;
    return null;
}
// Whether shapes.txt lists a route as a list (true) or an object (false); null where it does not list it.
bool? ShapeOf(string path) => ShapeLineOf(path)?.List;
// The lists written on the paths one step below a path, by their last segment.
IEnumerable<KeyValuePair<string, JsonNode?>> ListsBelow(string path) => store
    .Where(e => e.Key.StartsWith(path + "/", StringComparison.OrdinalIgnoreCase) && e.Key.IndexOf('/', path.Length + 1) < 0 && e.Value is JsonArray)
    .Select(e => KeyValuePair.Create(e.Key[(path.Length + 1)..], e.Value?.DeepClone()));
// The record type shapes.txt names for what a route reads (a list's items' type); null where it names none.
string? ReadTypeOf(string path) => ShapeLineOf(path)?.Type;

static bool Matches(string[] route, string[] segments) =>
    route.Length == segments.Length && route.Zip(segments).All(r => r.First == "{id}" || string.Equals(r.First, r.Second, StringComparison.OrdinalIgnoreCase));

// A route in shapes.txt reads as listed there. Otherwise a path whose last word is a plural noun reads a list (api/servicelines, api/roles/3/users);
// anything else, and a record by its id (api/users/3), reads one object (api/dashboard/me, api/clients/3/plan).
bool LooksLikeList(string path)
{
    if (ShapeOf(path) is { } listed) return listed;
    var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
    if (segments.Length > 0 && (int.TryParse(segments[^1], out _) || Guid.TryParse(segments[^1], out _))) return false;
    var last = segments.LastOrDefault(s => !int.TryParse(s, out _) && !Guid.TryParse(s, out _)) ?? "";
    return last.EndsWith('s') && !last.EndsWith("ss") && !last.EndsWith("us")
        && last is not ("settings" or "news" or "details" or "progress" or "access" or "status" or "comms");
}
