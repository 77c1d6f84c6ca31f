// Stand-in for the advisory portal, which can't be had here: its sign-in pages, the pages that the
// app's menu opens and the JSON API that the app calls. Its data lie in portal.json beside it (or the
// file given with --data); what the app changes (documents read, announcements deleted, agreements
// accepted, sessions) is kept in memory while it runs. Listens on http://127.0.0.1:5080, config.json's
// base address.
using System.Collections.Concurrent;
using System.Net;
using System.Text.Json.Nodes;

// Builds one Portal from the data file before the web host starts, and Map registers every route
// on it, so all requests share that object's dictionaries. Each page goes through Page and each
// API call through Api; both take the session from the cookie via Current, which drops a session
// idle longer than TimeoutMinutes and otherwise renews its LastActive. API calls also need the
// Authorization header to equal the session's token, which the page after sign-in hands over in
// its hdToken field. Read documents and deleted announcements are keyed by user name and client
// id, so they outlive a single session and follow the client chosen on MobileViewAsClient.
var dataPath = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault() ?? Path.Combine(AppContext.BaseDirectory, "portal.json");
var portal = new Portal(JsonNode.Parse(File.ReadAllText(dataPath)));
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args });
builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
portal.Map(app);
app.Run();

/// <summary>
/// The portal's pages and API on its data.
/// </summary>
class Portal
{
    const string SessionCookie = "ASP.NET_SessionId";
    const string ExpiredRedirect = "/Login.aspx?Message=SessionExpired";

    readonly JsonNode data;
    readonly ConcurrentDictionary<string, Session> sessions = new();
    readonly ConcurrentDictionary<string, HashSet<int>> readDocuments = new();
    readonly ConcurrentDictionary<string, HashSet<string>> deletedAnnouncements = new();
    readonly ConcurrentDictionary<string, bool> acceptedAgreements = new();

    public Portal(JsonNode data)
    {
        this.data = data;
    }

    class Session
    {
        public JsonNode User;
        public JsonNode Client;
        public string Token;
        public bool TouchIdSetup;
        public DateTime LastActive;
        public string Key => (string)User["UserName"] + "/" + (int)Client["Id"];
    }

    public void Map(WebApplication app)
    {
        app.MapGet("/jquery.js", () => Results.File(Path.Combine(AppContext.BaseDirectory, "wwwroot", "jquery.js"), "text/javascript"));
        app.MapGet("/Login.aspx", () => Html("Sign in", LoginForm(null)));
        app.MapPost("/Login.aspx", SignIn);
        app.MapGet("/LoginMobileSuccessful.aspx", (HttpContext context) => Page(context, session => Html("Signed in",
            Hidden("hdToken", session.Token) + Hidden("hdLandingUrl", LandingUrl(session))
            + Hidden("hdTouchIdSetup", session.TouchIdSetup ? "true" : "false") + "<p>Signing in...</p>")));
        app.MapGet("/ClientUserAgreement.aspx", (HttpContext context) => Page(context, session => Html("Client user agreement",
            "<h1>Client user agreement</h1><p>The portal shows your accounts and documents for your own use. Keep your sign-in details private.</p>"
            + "<form method=\"post\" action=\"/ClientUserAgreement.aspx\"><button>I agree</button></form>")));
        app.MapPost("/ClientUserAgreement.aspx", (HttpContext context) => Page(context, session =>
        {
            acceptedAgreements[(string)session.User["UserName"]] = true;
            return Results.Redirect("/LoginMobileSuccessful.aspx");
        }));
        app.MapGet("/Signout.aspx", (HttpContext context) =>
        {
            if (context.Request.Cookies.TryGetValue(SessionCookie, out var id))
            {
                sessions.TryRemove(id, out _);
            }
            context.Response.Cookies.Delete(SessionCookie);
            return Results.Redirect("/Login.aspx");
        });
        app.MapGet("/MobileViewAsClient.aspx", (HttpContext context) => Page(context, session => Html("View as client",
            "<h1>Select a client</h1>" + string.Concat(session.User["Clients"].AsArray().Select(id => Client((int)id)).Select(client =>
                $"<p><button id=\"client{client["Id"]}\" onclick=\"$.post('/MobileViewAsClient.aspx?ClientId={client["Id"]}').done(function(){{ invokeViewAsClientAction('{client["LandingPage"]}'); }})\">{Encode(client["Name"])}</button></p>")))));
        app.MapPost("/MobileViewAsClient.aspx", (HttpContext context, int clientId) => Page(context, session =>
        {
            if (!session.User["Clients"].AsArray().Any(id => (int)id == clientId))
            {
                return Results.StatusCode(403);
            }
            session.Client = Client(clientId);
            return Results.Ok();
        }));
        app.MapGet("/Contact.aspx", (HttpContext context) => Page(context, session =>
        {
            var advisor = session.Client["Advisor"];
            return Html("Contact", $"<h1>{Encode(advisor["Name"])}</h1>"
                + $"<p><a href=\"mailto:{advisor["Email"]}\">Email</a></p><p><a href=\"tel:{advisor["Phone"]}\">Call</a></p>"
                + $"<p><a href=\"geo:{advisor["Address"]}\">Office</a></p><p><a href=\"{((string)advisor["Website"]).Replace("http:", "httpext:")}\">Website</a></p>");
        }));
        app.MapGet("/DocumentPreview.aspx", (HttpContext context, int id) => Page(context, session =>
        {
            var document = Documents(session).FirstOrDefault(d => (int)d["Id"] == id);
            if (document == null)
            {
                return Results.NotFound();
            }
            lock (readDocuments)
            {
                readDocuments.GetOrAdd(session.Key, _ => new HashSet<int>()).Add(id);
            }
            return Html((string)document["Name"], $"<h1>{Encode(document["Name"])}</h1><p>{Encode(document["Text"])}</p>");
        }));
        app.MapGet("/{name}.aspx", (HttpContext context, string name) => Page(context, session =>
        {
            var lines = session.Client["Pages"][name];
            if (lines == null)
            {
                return Results.NotFound();
            }
            return Html(name, $"<h1>{Encode(session.Client["Name"])}: {Encode(name)}</h1>" + string.Concat(lines.AsArray().Select(line => $"<p>{Encode(line)}</p>")));
        }));

        app.MapGet("/api/MobileApp/GetNavMenuInfo", (HttpContext context) => Api(context, true, session => Results.Json(MenuData(session))));
        app.MapGet("/api/MobileApp/GetTimeout", (HttpContext context) => Api(context, true, session => Results.Json((int)data["TimeoutMinutes"])));
        app.MapGet("/api/Documents/GetLabels", (HttpContext context) => Api(context, false, session => Results.Json(new { Get = data["Labels"] })));
        app.MapGet("/api/Documents/GetMobileDocumentsSectionData", (HttpContext context) => Api(context, false, session => Results.Json(DocumentSection(session, context.Request.Query))));
        app.MapPost("/api/Announcements/DeleteClientAnnouncement/{id}", (HttpContext context, int id) => Api(context, false, session => DeleteAnnouncement(session, "client", id)));
        app.MapPost("/api/Announcements/DeleteSystemAnnouncement/{id}", (HttpContext context, int id) => Api(context, false, session => DeleteAnnouncement(session, "system", id)));
    }

    IResult SignIn(HttpContext context)
    {
        var form = context.Request.Form;
        var user = data["Users"].AsArray().FirstOrDefault(u => string.Equals((string)u["UserName"], form["UserName"], StringComparison.OrdinalIgnoreCase)
            && (string)u["Password"] == form["Password"] && string.Equals((string)u["PortalCode"], form["PortalCode"], StringComparison.OrdinalIgnoreCase));
        if (user == null)
        {
            var error = string.IsNullOrWhiteSpace(form["UserName"]) ? "Please enter your user name." : "The user name, password or portal code is not correct.";
            return Html("Sign in", LoginForm(error));
        }

        // The session id is base64, so the cookie's value ends in equals signs; it is sent as it
        // is, not escaped.
        var id = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        sessions[id] = new Session
        {
            User = user,
            Client = Client((int)user["Clients"][0]),
            Token = Guid.NewGuid().ToString("N"),
            TouchIdSetup = form["TouchId"] == "on",
            LastActive = DateTime.Now
        };
        context.Response.Headers.Append("Set-Cookie", $"{SessionCookie}={id}; path=/; httponly");
        return Results.Redirect("/LoginMobileSuccessful.aspx");
    }

    /// <summary>
    /// The session of the request's cookie, if it has not been idle past the timeout.
    /// </summary>
    Session Current(HttpContext context)
    {
        if (!context.Request.Cookies.TryGetValue(SessionCookie, out var id) || !sessions.TryGetValue(id, out var session))
        {
            return null;
        }
        if ((DateTime.Now - session.LastActive).TotalMinutes > (double)data["TimeoutMinutes"])
        {
            sessions.TryRemove(id, out _);
            return null;
        }
        session.LastActive = DateTime.Now;
        return session;
    }

    IResult Page(HttpContext context, Func<Session, IResult> page)
    {
        var session = Current(context);
        return session == null ? Results.Redirect(ExpiredRedirect) : page(session);
    }

    /// <summary>
    /// An API call needs the session cookie and its token; the menu's calls answer an ended session
    /// with the redirect to the sign-in page, the others with 401.
    /// </summary>
    IResult Api(HttpContext context, bool redirect, Func<Session, IResult> call)
    {
        var session = Current(context);
        if (session == null || session.Token != context.Request.Headers.Authorization.ToString())
        {
            return redirect ? Results.Redirect(ExpiredRedirect) : Results.Unauthorized();
        }
        return call(session);
    }

    /// <summary>
    /// An advisor first picks a client; a user who has not accepted the client user agreement sees
    /// it first; else the client's landing page.
    /// </summary>
    string LandingUrl(Session session)
    {
        if (session.User["Advisor"] != null)
        {
            return "MobileViewAsClient.aspx";
        }
        if ((bool?)session.User["AgreementAccepted"] == false && !acceptedAgreements.ContainsKey((string)session.User["UserName"]))
        {
            return "ClientUserAgreement.aspx";
        }
        return (string)session.Client["LandingPage"];
    }

    JsonNode Client(int id) => data["Clients"].AsArray().First(c => (int)c["Id"] == id);

    IEnumerable<JsonNode> Documents(Session session) => session.Client["Documents"].AsArray();

    bool IsUnread(Session session, JsonNode document)
    {
        lock (readDocuments)
        {
            return (bool)document["Unread"] && !(readDocuments.TryGetValue(session.Key, out var read) && read.Contains((int)document["Id"]));
        }
    }

    IEnumerable<JsonNode> Announcements(Session session, string kind)
    {
        var all = kind == "client" ? session.Client["ClientAnnouncements"].AsArray() : data["SystemAnnouncements"].AsArray();
        lock (deletedAnnouncements)
        {
            var deleted = deletedAnnouncements.GetOrAdd(session.Key, _ => new HashSet<string>());
            return all.Where(a => !deleted.Contains(kind + (int)a["Id"])).ToList();
        }
    }

    IResult DeleteAnnouncement(Session session, string kind, int id)
    {
        var announcement = Announcements(session, kind).FirstOrDefault(a => (int)a["Id"] == id);
        if (announcement == null || !(bool)announcement["CanDelete"])
        {
            return Results.NotFound();
        }
        lock (deletedAnnouncements)
        {
            deletedAnnouncements[session.Key].Add(kind + id);
        }
        return Results.Ok();
    }

    /// <summary>
    /// MobileData: the menu with its colours, the unread count on Documents and the announcements
    /// as the Announcements item's PageData.
    /// </summary>
    object MenuData(Session session)
    {
        var colors = data["MenuItemColors"];
        JsonObject Item(JsonNode source)
        {
            var item = source.DeepClone().AsObject();
            foreach (var color in colors.AsObject())
            {
                item[color.Key] = color.Value.DeepClone();
            }
            if ((int?)item["MobilePageTypeId"] == 11)
            {
                item["Count"] = Documents(session).Count(d => IsUnread(session, d));
            }
            if ((int?)item["MobilePageTypeId"] == 8)
            {
                item["PageData"] = new JsonObject
                {
                    ["ClientAnnouncements"] = new JsonArray(Announcements(session, "client").Select(a => a.DeepClone()).ToArray()),
                    ["SystemAnnouncements"] = new JsonArray(Announcements(session, "system").Select(a => a.DeepClone()).ToArray())
                };
            }
            if (item["ChildMenuItems"] is JsonArray children)
            {
                item["ChildMenuItems"] = new JsonArray(children.Select(Item).ToArray());
            }
            return item;
        }

        var userRow = data["UserRowColors"].DeepClone().AsObject();
        userRow["Title"] = (string)session.Client["Name"];
        userRow["EnterpriseAsOfDate"] = (string)session.Client["AsOfDate"];
        return new JsonObject
        {
            ["MenuBackgroundColor"] = (string)data["MenuBackgroundColor"],
            ["MenuTextColor"] = (string)data["MenuTextColor"],
            ["UsernameMenuItem"] = userRow,
            ["MenuItems"] = new JsonArray(data["Menu"].AsArray().Select(Item).ToArray())
        };
    }

    /// <summary>
    /// The folder's items (the top when FolderId is empty) whose name holds the search text, with
    /// every label (All) or one of them (Any), sorted; folders and documents are grouped when both
    /// are there.
    /// </summary>
    object DocumentSection(Session session, IQueryCollection query)
    {
        int? folderId = int.TryParse(query["FolderId"], out var folder) ? folder : null;
        var search = query["SearchText"].ToString();
        var labelIds = query["labelIds"].Select(int.Parse).ToList();
        var all = query["LabelFilterOperator"] == "All";
        bool Matches(string name) => name.Contains(search, StringComparison.OrdinalIgnoreCase);

        var documents = Documents(session).Where(d => (int?)d["FolderId"] == folderId && Matches((string)d["Name"]))
            .Where(d =>
            {
                var labels = d["Labels"].AsArray().Select(l => (int)l).ToList();
                return labelIds.Count == 0 || (all ? labelIds.All(labels.Contains) : labelIds.Any(labels.Contains));
            });
        var folders = folderId == null && labelIds.Count == 0 ? session.Client["Folders"].AsArray().Where(f => Matches((string)f["Name"])) : Enumerable.Empty<JsonNode>();

        var column = query["SortColumn"].ToString();
        Func<JsonNode, string> key = column == "FileName" ? n => (string)n["Name"] : column == "FileType" ? n => (string)n["FileType"] ?? "" : n => (string)n["PostDate"];
        IEnumerable<JsonNode> Sort(IEnumerable<JsonNode> items) => query["SortDirection"] == "Desc"
            ? items.OrderByDescending(key, StringComparer.OrdinalIgnoreCase) : items.OrderBy(key, StringComparer.OrdinalIgnoreCase);

        var groups = new List<object>();
        var folderItems = Sort(folders).Select(f => new
        {
            ItemId = (int)f["Id"], ItemType = "Folder", Title = (string)f["Name"], Subtitle = "Folder",
            Icon = "\uf07b", IconFontFamily = "FontAwesome", IconColor = "#F0AD4E", IsUnread = false
        }).ToList();
        var documentItems = Sort(documents).Select(d => new
        {
            ItemId = (int)d["Id"], ItemType = "Document", Title = (string)d["Name"], Subtitle = $"{d["FileType"]} · {d["PostDate"]}",
            Icon = "\uf15b", IconFontFamily = "FontAwesome", IconColor = "#007CC0", IsUnread = IsUnread(session, d),
            ItemDetails = new[]
            {
                new { Title = "Name", Value = (string)d["Name"] },
                new { Title = "Type", Value = (string)d["FileType"] },
                new { Title = "Posted", Value = (string)d["PostDate"] },
                new { Title = "Labels", Value = string.Join(", ", d["Labels"].AsArray().Select(l => (string)data["Labels"].AsArray().First(x => (int)x["LabelId"] == (int)l)["LabelName"])) }
            }
        }).ToList();
        if (folderItems.Count > 0)
        {
            groups.Add(new { GroupName = "Folders", Items = folderItems });
        }
        if (documentItems.Count > 0)
        {
            groups.Add(new { GroupName = "Documents", Items = documentItems });
        }

        return new
        {
            UnreadCount = Documents(session).Count(d => IsUnread(session, d)),
            ShowGroupHeaders = groups.Count > 1,
            HasLabelsPermission = (bool)session.Client["HasLabelsPermission"],
            Groups = groups
        };
    }

    static string LoginForm(string error) =>
        "<h1>Sign in</h1>" + (error == null ? "" : $"<p id=\"loginError\">{Encode(error)}</p>") + """
        <form id="loginForm" method="post" action="/Login.aspx">
          <p><label>User name <input id="UserLogin_UserName" name="UserName"></label></p>
          <p><label>Password <input id="UserLogin_Password" name="Password" type="password"></label></p>
          <p><label>Portal code <input id="PortalCode" name="PortalCode"></label></p>
          <p id="rememberMeRow"><label><input id="rememberMeCheckbox" type="checkbox" name="RememberMe"> Remember me</label></p>
          <p id="touchIdRow"><label><input id="touchIdCheckbox" type="checkbox" name="TouchId"> Touch ID</label></p>
          <p><button id="UserLogin_LoginButton" type="button">Login</button></p>
        </form>
        <div id="divSignInWithTouchId" style="display:none"><button id="touchIdSigninPrompt" type="button">Sign in with Touch ID</button></div>
        <script>
          function call(name, arg) { if (typeof window[name] === 'function') { window[name](arg); } }
          function RememberMeSwitchOff() { $('#rememberMeRow').hide(); }
          function TouchIDSwitchOff() { $('#touchIdRow').hide(); }
          function TouchIdHardwareNotFound() { $('#touchIdRow').hide(); $('#divSignInWithTouchId').hide(); }
          $('#rememberMeCheckbox').change(function () { call(this.checked ? 'invokeRememberMeEnrollAction' : 'invokeRememberMeUnenrollAction'); });
          $('#touchIdCheckbox').change(function () { call(this.checked ? 'invokeTouchIdEnrollAction' : 'invokeTouchIdUnenrollAction'); });
          $('#UserLogin_LoginButton').click(function () {
            call('invokeLoginClickAction', JSON.stringify({ username: $('#UserLogin_UserName').val(), portalCode: $('#PortalCode').val() }));
            // The form posts a second later: the app reads the fields when told, and a web view
            // runs no script in a page whose post is under way; a slow first start needs the time.
            setTimeout(function () { $('#loginForm').submit(); }, 1000);
          });
        </script>
        """;

    static string Hidden(string id, string value) => $"<input type=\"hidden\" id=\"{id}\" value=\"{Encode(value)}\">";

    static string Encode(object value) => WebUtility.HtmlEncode(value?.ToString());

    static IResult Html(string title, string body) =>
        Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Encode(title)}</title><script src=\"/jquery.js\"></script></head><body>{body}</body></html>", "text/html");
}
