// Stand-in for the outside services the program talks to: the sign-in token endpoint, Microsoft
// Graph (a group's drive and the signed-in user's events), the e-mail API and the signing service.
// All state lives as files under the data folder given as the first argument.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;

// Serves local versions of the token endpoint, Graph drive and event calls, the e-mail API and the
// signing service, keeping all state in files under the data folder. Issued tokens are appended to
// tokens.txt under tokensLock, and the Graph group's filter reads them back. Drive item ids are
// the base64url of the item's path, so Download can turn an id back into a file through ItemPath
// and Full. Each signing document is a GUID-named folder whose status.txt starts as Pending and is
// changed only by the completion route.
var dataArg = args.Length > 0 && !args[0].StartsWith("--");
var data = Path.GetFullPath(dataArg ? args[0] : "./data/standins");
var driveRoot = Path.Combine(data, "drive") + Path.DirectorySeparatorChar;
var tokensFile = Path.Combine(data, "tokens.txt");
var tokensLock = new object();
foreach (var dir in new[] { "drive", "events", "outbox", "signiflow" })
    Directory.CreateDirectory(Path.Combine(data, dir));

var builder = WebApplication.CreateBuilder(dataArg ? args[1..] : args);
if (builder.Configuration["urls"] == null)
    builder.WebHost.UseUrls("http://127.0.0.1:5100");
var app = builder.Build();

// ---- sign-in token: access_token is the last field, nothing after the closing brace; a client
// secret other than appsettings.json's gets an error answer, as from the real endpoint
app.MapPost("/{tenant}/oauth2/token", async (HttpRequest request) =>
{
    if ((await request.ReadFormAsync())["client_secret"] != "local-secret")
        return Results.Json(new JsonObject { ["error"] = "invalid_client", ["error_description"] = "AADSTS7000215: Invalid client secret provided." }, statusCode: 401);
    // The token is random hex, not a JWT as the real endpoint issues, and only client_secret is
    // checked: tenant, client_id and grant_type are ignored.
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
    lock (tokensLock) File.AppendAllText(tokensFile, token + "\n");
    return Results.Text($"{{\"token_type\":\"Bearer\",\"expires_in\":3599,\"access_token\":\"{token}\"}}", "application/json");
});

// ---- Graph: every call needs a bearer token issued above
var graph = app.MapGroup("/v1.0").AddEndpointFilter(async (ctx, next) =>
{
    var auth = ctx.HttpContext.Request.Headers.Authorization.ToString();
    string[] issued;
    lock (tokensLock) issued = File.Exists(tokensFile) ? File.ReadAllLines(tokensFile) : [];
    // Any token ever written to tokens.txt passes, with no expiry despite the 3599 seconds given
    // and no check of scopes or permissions, unlike Graph.
    return auth.StartsWith("Bearer ") && issued.Contains(auth[7..])
        ? await next(ctx)
        : GraphError(401, "InvalidAuthenticationToken", "Access token is missing or was not issued here.");
});

// Drive items by path: root, root/children, root:/{path}, root:/{path}:/children, root:/{path}:/content
graph.Map("/groups/{groupId}/drive/{**rest}", async (HttpContext ctx, string groupId) =>
{
    // The raw target keeps escaped ':' and '/' inside names apart from the ones Graph's syntax uses.
    var raw = ctx.Features.Get<IHttpRequestFeature>()!.RawTarget.Split('?')[0];
    var rest = raw[(raw.IndexOf("/drive/") + 7)..];
    string op = "", rel;
    if (rest == "root" || rest == "root/children")
    {
        rel = "";
        op = rest == "root" ? "" : "children";
    }
    else if (rest.StartsWith("root:/"))
    {
        var p = rest[6..];
        foreach (var o in new[] { "children", "content" })
            if (p.EndsWith(":/" + o)) { op = o; p = p[..^(o.Length + 2)]; }
        rel = string.Join("/", p.TrimEnd(':').Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString));
    }
    else return GraphError(400, "invalidRequest", $"Unsupported drive path '{rest}'.");

    Directory.CreateDirectory(Full(groupId, "")); // a group's drive always has its root
    var full = Full(groupId, rel);
    var exists = File.Exists(full) || Directory.Exists(full);
    switch (ctx.Request.Method, op)
    {
        case ("GET", ""):
            return exists ? Results.Json(Item(ctx, groupId, rel)) : NotFound(rel);
        case ("DELETE", ""):
            if (!exists) return NotFound(rel);
            // Deletion here is permanent, whereas Graph moves a deleted drive item to the recycle
            // bin.
            if (Directory.Exists(full)) Directory.Delete(full, true); else File.Delete(full);
            return Results.NoContent();
        case ("GET", "children"):
            if (!Directory.Exists(full)) return NotFound(rel);
            var children = Directory.GetFileSystemEntries(full).Select(Path.GetFileName).Order(StringComparer.Ordinal)
                .Select(name => (JsonNode)Item(ctx, groupId, rel == "" ? name! : rel + "/" + name));
            return Results.Json(new JsonObject { ["value"] = new JsonArray(children.ToArray()) });
        case ("POST", "children"):
            if (!Directory.Exists(full)) return NotFound(rel);
            var body = await JsonNode.ParseAsync(ctx.Request.Body);
            var name = body?["name"]?.GetValue<string>();
            if (string.IsNullOrEmpty(name) || name.Contains('/') || body?["folder"] == null)
                return GraphError(400, "invalidRequest", "Only folders with a name can be added here.");
            var childRel = rel == "" ? name : rel + "/" + name;
            var child = Full(groupId, childRel);
            if (File.Exists(child) || Directory.Exists(child))
                return GraphError(409, "nameAlreadyExists", $"'{childRel}' already exists.");
            Directory.CreateDirectory(child);
            return Results.Json(Item(ctx, groupId, childRel), statusCode: 201);
        case ("PUT", "content"):
            if (rel == "" || Directory.Exists(full)) return GraphError(400, "invalidRequest", "Content goes to a file path.");
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            await using (var file = File.Create(full))
                await ctx.Request.Body.CopyToAsync(file);
            return Results.Json(Item(ctx, groupId, rel), statusCode: exists ? 200 : 201);
        default:
            return GraphError(405, "notSupported", $"{ctx.Request.Method} is not supported here.");
    }
});

// Drive item content by drive id and item id
graph.MapGet("/drives/{driveId}/items/{itemId}/content", (string driveId, string itemId) => Download(driveId, itemId));

// Events of the signed-in user
var eventsDir = Path.Combine(data, "events");
graph.MapPost("/me/events", async (HttpContext ctx) =>
{
    var ev = (await JsonNode.ParseAsync(ctx.Request.Body))!.AsObject();
    var id = Guid.NewGuid().ToString("N");
    ev["id"] = id;
    ev["createdDateTime"] = DateTimeOffset.UtcNow.ToString("o");
    ev["webLink"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/events/{id}";
    await File.WriteAllTextAsync(Path.Combine(eventsDir, id + ".json"), ev.ToJsonString());
    return Results.Json(ev, statusCode: 201);
});
// Like Graph, ten events a page, with a next link to the rest.
graph.MapGet("/me/events", (HttpContext ctx) =>
{
    var events = Directory.GetFiles(eventsDir, "*.json").Select(f => JsonNode.Parse(File.ReadAllText(f))!)
        .OrderBy(e => (string?)e["createdDateTime"], StringComparer.Ordinal).ToList();
    int.TryParse(ctx.Request.Query["$skip"], out var from);
    var page = new JsonObject { ["value"] = new JsonArray(events.Skip(from).Take(10).ToArray()) };
    if (events.Count > from + 10)
        page["@odata.nextLink"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/v1.0/me/events?$skip={from + 10}";
    return Results.Json(page);
});

// ---- browser links (no token, like Graph's pre-authenticated download URLs)
app.MapGet("/download/{driveId}/{itemId}", (string driveId, string itemId) => Download(driveId, itemId));
app.MapGet("/events/{id:guid}", (Guid id) =>
{
    var file = Path.Combine(eventsDir, id.ToString("N") + ".json");
    return File.Exists(file) ? Results.Text(File.ReadAllText(file), "application/json") : Results.NotFound();
});

// ---- e-mail API: each posted mail is kept as a JSON file in the outbox
foreach (var kind in new[] { "send", "sendwithattachment" })
    app.MapPost("/email/" + kind, async (HttpRequest request) =>
    {
        var mail = await new StreamReader(request.Body).ReadToEndAsync();
        var file = Path.Combine(data, "outbox", $"{DateTime.UtcNow:yyyyMMdd-HHmmss-fff}-{kind}-{Guid.NewGuid():N}.json");
        await File.WriteAllTextAsync(file, mail);
        return Results.Ok();
    });

// ---- signing service: a document is a folder with a copy of the file, the emails and the status
app.MapPost("/signiflow/SendSignFlowDocument", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    string docname = form["docname"].ToString();
    if (!File.Exists(docname)) return Results.Text($"Document '{docname}' not found.", "text/plain", statusCode: 400);
    var id = Guid.NewGuid().ToString("N");
    var dir = Directory.CreateDirectory(Path.Combine(data, "signiflow", id)).FullName;
    File.Copy(docname, Path.Combine(dir, Path.GetFileName(docname)));
    File.WriteAllText(Path.Combine(dir, "emails.txt"), form["emails"].ToString());
    File.WriteAllText(Path.Combine(dir, "status.txt"), "Pending");
    return Results.Text(id, "text/plain");
});
app.MapPost("/signiflow/GetSignFlowDocStatus", async (HttpRequest request) =>
{
    var dir = SignDir((await request.ReadFormAsync())["docIDfield"].ToString());
    return dir == null ? Results.Text("Unknown document", "text/plain", statusCode: 404)
        : Results.Text(File.ReadAllText(Path.Combine(dir, "status.txt")), "text/plain");
});
// Stand-in only: the signer completes or rejects the document.
app.MapPost("/signiflow/documents/{id}/{status:regex(^(Completed|Rejected)$)}", (string id, string status) =>
{
    var dir = SignDir(id);
    if (dir == null) return Results.NotFound();
    File.WriteAllText(Path.Combine(dir, "status.txt"), status);
    return Results.Text(status, "text/plain");
});

app.Run();

// A drive's file or folder; the path must stay inside the drive folder.
string Full(string driveId, string rel)
{
    var full = Path.GetFullPath(Path.Combine(driveRoot, driveId, rel));
    return full.StartsWith(driveRoot) ? full : throw new InvalidOperationException($"'{rel}' is outside the drive.");
}

// An item's id is its path in the drive, base64url-encoded, so it can be resolved back.
string ItemId(string rel) => rel == "" ? "root" : Base64Url.EncodeToString(Encoding.UTF8.GetBytes(rel));

string? ItemPath(string id)
{
    if (id == "root") return "";
    try { return Encoding.UTF8.GetString(Base64Url.DecodeFromChars(id)); }
    catch (FormatException) { return null; }
}

JsonObject Item(HttpContext ctx, string driveId, string rel)
{
    var full = Full(driveId, rel);
    var isFolder = Directory.Exists(full);
    var url = $"{ctx.Request.Scheme}://{ctx.Request.Host}/download/{Uri.EscapeDataString(driveId)}/{ItemId(rel)}";
    var item = new JsonObject
    {
        ["id"] = ItemId(rel),
        ["name"] = rel == "" ? "root" : Path.GetFileName(rel),
        ["createdDateTime"] = new DateTimeOffset(File.GetCreationTimeUtc(full)).ToString("o"),
        ["lastModifiedDateTime"] = new DateTimeOffset(File.GetLastWriteTimeUtc(full)).ToString("o"),
        ["webUrl"] = url,
        ["size"] = isFolder ? 0 : new FileInfo(full).Length,
        ["parentReference"] = new JsonObject { ["driveId"] = driveId },
    };
    if (isFolder)
        item["folder"] = new JsonObject { ["childCount"] = Directory.GetFileSystemEntries(full).Length };
    else
    {
        item["file"] = new JsonObject { ["mimeType"] = MimeType(full) };
        // This download URL stays valid as long as the file exists, while Graph's
        // pre-authenticated download URLs expire after a short time.
        item["@microsoft.graph.downloadUrl"] = url;
    }
    return item;
}

IResult Download(string driveId, string itemId)
{
    var rel = ItemPath(itemId);
    if (rel == null) return GraphError(400, "invalidRequest", $"Bad item id '{itemId}'.");
    var full = Full(driveId, rel);
    // For the /drives content route the bytes are sent directly, whereas Graph answers a content
    // request with a 302 redirect to a download URL.
    return File.Exists(full) ? Results.File(full, MimeType(full), Path.GetFileName(full)) : NotFound(rel);
}

string MimeType(string path) =>
    new FileExtensionContentTypeProvider().TryGetContentType(path, out var type) ? type : "application/octet-stream";

string? SignDir(string id)
{
    var dir = Path.Combine(data, "signiflow", id);
    return Guid.TryParseExact(id, "N", out _) && Directory.Exists(dir) ? dir : null;
}

IResult NotFound(string rel) => GraphError(404, "itemNotFound", $"The resource '{rel}' could not be found.");

IResult GraphError(int status, string code, string message) =>
    Results.Json(new JsonObject { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, statusCode: status);
