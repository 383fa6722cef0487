// Stands in for the program's media server, which can't be had here: a small working replacement
// answering only the routes the program calls, from the data in data.json (or --data <file>).
// Uploads are stored under ./uploads (or --uploads <folder>). Listens on http://localhost:8080
// unless --urls says otherwise.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;

namespace RalmetoServer
{
    public static class ServerApp
    {
        static readonly string[] Sections = { "media_type", "media_attribute_type", "project", "project_category" };

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (builder.Configuration["urls"] == null)
            {
                builder.WebHost.UseUrls("http://localhost:8080");
            }
            builder.WebHost.ConfigureKestrel(options => options.Limits.MaxRequestBodySize = null);
            builder.Services.Configure<FormOptions>(options => options.MultipartBodyLengthLimit = long.MaxValue);
            var app = builder.Build();

            var data = JsonNode.Parse(File.ReadAllText(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
            var uploads = builder.Configuration["uploads"] ?? Path.Combine(Directory.GetCurrentDirectory(), "uploads");
            var tokens = new ConcurrentDictionary<string, JsonNode>();

            app.MapGet("/version.txt", () => (string)data["version"]);

            app.MapPost("/api/ralmeto/get_token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var user = Find(data["users"], "username", form["connect_un"]);
                if (user == null || (string)user["password"] != form["connect_pw"])
                {
                    return Refuse("Wrong user name or password.");
                }
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = user;
                return Root(new JsonObject { ["api_token"] = token, ["userid"] = (string)user["id"] });
            });

            app.MapPost("/api/main/select_all", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (!tokens.ContainsKey(form["auth_token"].ToString()))
                {
                    return Refuse("Session expired, please sign in again.");
                }
                string section = form["section"];
                if (!Sections.Contains(section))
                {
                    return Refuse("Unknown section " + section + ".");
                }
                IEnumerable<JsonNode> rows = data[section].AsArray();
                string where = form["where"];
                if (!string.IsNullOrEmpty(where))
                {
                    int eq = where.IndexOf("EQ", StringComparison.Ordinal);
                    if (eq < 0)
                    {
                        return Refuse("Invalid where " + where + ".");
                    }
                    string column = where.Substring(0, eq), value = where.Substring(eq + 2);
                    rows = rows.Where(row => Text(row[column]) == value);
                }
                string orderBy = form["order_by"];
                if (!string.IsNullOrEmpty(orderBy))
                {
                    rows = rows.OrderBy(row => double.TryParse(Text(row[orderBy]), NumberStyles.Float, CultureInfo.InvariantCulture, out var n) ? n : double.MaxValue);
                }
                return Root(new JsonObject { [section] = new JsonArray(rows.Select(row => row.DeepClone()).ToArray()) });
            });

            app.MapPost("/api/ralmeto/get_permissions", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var user = Find(data["users"], "id", form["user_id"]);
                if (!tokens.ContainsKey(form["auth_token"].ToString()) || user == null)
                {
                    return Refuse("Session expired, please sign in again.");
                }
                var tables = new JsonArray(
                    new JsonObject { ["table"] = "projects", ["access"] = (bool)user["projects"] },
                    new JsonObject { ["table"] = "media", ["access"] = (bool)user["media"] });
                return Root(new JsonObject { ["api_permissions"] = new JsonObject { ["tables"] = tables } });
            });

            app.MapPost("/api/ralmeto/put_project_file", (HttpRequest request) =>
                Store(request, tokens, uploads, "folder_id", data["project_category"], "folder"));

            app.MapPost("/api/ralmeto/put_media_library", (HttpRequest request) =>
                Store(request, tokens, uploads, "media_type_id", data["media_type"], "media type"));

            return app;
        }

        /// <summary>
        /// Stores the multipart part "file" under the uploads folder with the query's fields in a
        /// .json beside it, once the token and the target row (folder or media type) are known.
        /// </summary>
        static async Task<IResult> Store(HttpRequest request, ConcurrentDictionary<string, JsonNode> tokens, string uploads,
            string targetField, JsonNode targetRows, string targetName)
        {
            var query = request.Query;
            if (!tokens.ContainsKey(query["auth_token"].ToString()))
            {
                return Refuse("Session expired, please sign in again.");
            }
            if (Find(targetRows, "id", query[targetField]) == null)
            {
                return Refuse("Unknown " + targetName + " " + query[targetField] + ".");
            }
            var file = request.HasFormContentType ? (await request.ReadFormAsync()).Files["file"] : null;
            if (file == null)
            {
                return Refuse("No file was sent.");
            }
            Directory.CreateDirectory(uploads);
            string stored = Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(file.FileName);
            using (var target = File.Create(Path.Combine(uploads, stored)))
            {
                await file.CopyToAsync(target);
            }
            var fields = new JsonObject();
            foreach (var pair in query)
            {
                fields[pair.Key] = pair.Value.ToString();
            }
            File.WriteAllText(Path.Combine(uploads, stored + ".json"), fields.ToJsonString());
            return Root(new JsonObject { ["stored"] = stored, ["size"] = file.Length });
        }

        static JsonNode Find(JsonNode rows, string key, string value)
        {
            return rows.AsArray().FirstOrDefault(row => Text(row[key]) == value);
        }

        static string Text(JsonNode node)
        {
            return node == null ? null : node.ToString();
        }

        static IResult Root(JsonObject root)
        {
            return Results.Text(new JsonObject { ["root"] = root }.ToJsonString(), "application/json");
        }

        /// <summary>
        /// A refusal is still HTTP 200: the program reads any other status as a lost connection.
        /// </summary>
        static IResult Refuse(string message)
        {
            return Root(new JsonObject { ["status"] = "error", ["message"] = message });
        }
    }
}
