// Stand-in for the AGAVE cloud web API that WEB ports use (Exchange.authorizationpsw / SendRequestAgave,
// MainWindow.LogIn): a small HTTP server on 127.0.0.1 serving, under its base URL (the port's URL),
//   POST auth/login                  {email, password} -> session keys; a wrong login or password gets 401
//   GET  facilities                  the user's facilities
//   GET  facilities/{id}/things      the devices of a facility
//   POST things/{id}/registers       {registers:[{start (hex), quantity, functioncode}]} -> their values
//   GET  things/{id}/journal         the device's journal (message_log, event_log, oscillogram_file items)
//   POST things/{id}/commands        {command, password_command} -> request id; a wrong password gets 403
//   GET  files/{id}                  a file as base64
// from a small data file. Every call but the login needs the keys in X-Access-Key-Id / X-Secret-Access-Key.
// usage: AgaveWeb [--url http://127.0.0.1:8080/] [--data agave-data.json]
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

var opt = new Dictionary<string, string> { ["--url"] = "http://127.0.0.1:8080/", ["--data"] = Path.Combine(AppContext.BaseDirectory, "agave-data.json") };
for (int i = 0; i + 1 < args.Length; i += 2) opt[args[i]] = args[i + 1];

JsonNode data = JsonNode.Parse(File.ReadAllText(opt["--data"]));
var sessions = new Dictionary<string, string>();
int requestId = 0;
var listener = new HttpListener();
listener.Prefixes.Add(opt["--url"]);
listener.Start();
string basePath = new Uri(opt["--url"]).AbsolutePath;
Console.WriteLine($"AGAVE stand-in on {opt["--url"]}, data {opt["--data"]}");

JsonNode Thing(string id) => data["facilities"].AsArray().SelectMany(f => f["things"].AsArray()).FirstOrDefault(t => (string)t["id"] == id);
JsonObject Ok(JsonNode result) => new() { ["status"] = "ok", ["code"] = 200, ["result"] = result };
JsonArray Items(IEnumerable<JsonNode> items) => new(items.ToArray());

while (true)
{
    var ctx = listener.GetContext();
    string path = ctx.Request.Url.AbsolutePath.Substring(basePath.Length).Trim('/'), method = ctx.Request.HttpMethod;
    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
    string[] p = path.Split('/');
    JsonNode reply = null;
    int code = 200;
    string key = ctx.Request.Headers["X-Access-Key-Id"];
    if (method == "POST" && path == "auth/login")
    {
        var login = JsonNode.Parse(body);
        if ((string)login["email"] == (string)data["user"]["email"] && (string)login["password"] == (string)data["user"]["password"])
        {
            string id = Guid.NewGuid().ToString("N"), secret = Guid.NewGuid().ToString("N");
            sessions[id] = secret;
            reply = Ok(new JsonObject { ["accessKeyId"] = id, ["renewalToken"] = Guid.NewGuid().ToString("N"), ["secretAccessKey"] = secret });
        }
        else code = 401;
    }
    else if (key == null || !sessions.TryGetValue(key, out var s) || s != ctx.Request.Headers["X-Secret-Access-Key"])
        code = 401;
    else if (method == "GET" && path == "facilities")
        reply = Ok(new JsonObject
        {
            ["filters"] = new JsonObject { ["limit"] = 100, ["start"] = 0 },
            ["items"] = Items(data["facilities"].AsArray().Select(f => new JsonObject
            {
                ["id"] = (string)f["id"],
                ["facility"] = new JsonObject { ["id"] = (string)f["id"], ["name"] = (string)f["name"], ["address"] = (string)f["address"], ["photo"] = "" },
                ["role"] = new JsonObject { ["id"] = "operator" },
                ["user"] = new JsonObject { ["id"] = "1", ["name"] = (string)data["user"]["email"] }
            }))
        });
    else if (method == "GET" && p.Length == 3 && p[0] == "facilities" && p[2] == "things")
    {
        var f = data["facilities"].AsArray().FirstOrDefault(x => (string)x["id"] == p[1]);
        if (f == null) code = 404;
        else reply = Ok(new JsonObject
        {
            ["filters"] = new JsonObject { ["limit"] = 100, ["start"] = 0 },
            ["items"] = Items(f["things"].AsArray().Select(t => new JsonObject
            {
                ["id"] = (string)t["id"], ["name"] = (string)t["name"], ["number"] = (string)t["number"], ["enabled"] = true,
                ["type"] = new JsonObject { ["id"] = (string)t["type"] },
                ["equipment"] = new JsonObject { ["id"] = (string)t["type"], ["name"] = (string)t["name"] },
                ["shadow"] = new JsonObject { ["interface"] = new JsonObject { ["slave_address"] = (int)t["slave_address"] } }
            }))
        });
    }
    else if (p.Length == 3 && p[0] == "things" && Thing(p[1]) is JsonNode t)
    {
        if (method == "POST" && p[2] == "registers")
        {
            var table = t["registers"]?.AsObject() ?? new JsonObject();
            ushort Value(int addr) => table.Select(b => (start: Convert.ToInt32(b.Key, 16), values: b.Value.AsArray()))
                .Where(b => addr >= b.start && addr < b.start + b.values.Count).Select(b => (ushort)b.values[addr - b.start]).FirstOrDefault();
            reply = Ok(new JsonObject
            {
                ["shadow"] = new JsonObject
                {
                    ["online"] = true,
                    ["registers"] = Items(JsonNode.Parse(body)["registers"].AsArray().Select(r => new JsonObject
                    {
                        ["start"] = (string)r["start"], ["quantity"] = (int)r["quantity"], ["functioncode"] = (int)r["functioncode"],
                        ["data"] = Items(Enumerable.Range(Convert.ToInt32((string)r["start"], 16), (int)r["quantity"]).Select(a => (JsonNode)Value(a)))
                    }))
                },
                ["updated"] = DateTime.UtcNow.ToString("o")
            });
        }
        else if (method == "GET" && p[2] == "journal")
        {
            var items = t["journal"]?.AsArray().Select(j => { var c = j.DeepClone(); c["thing"] = new JsonObject { ["id"] = p[1] }; return c; }).ToArray() ?? [];
            reply = Ok(new JsonObject { ["items"] = Items(items), ["filters"] = new JsonObject { ["limit"] = 100, ["start"] = 0 }, ["totals"] = items.Length });
        }
        else if (method == "POST" && p[2] == "commands")
        {
            var cmd = JsonNode.Parse(body);
            if (t["commandPassword"] != null && (string)cmd["password_command"] != (string)t["commandPassword"]) code = 403;
            else
            {
                Console.WriteLine($"command to {p[1]}: {(string)cmd["command"]}");
                reply = Ok(new JsonObject { ["reqId"] = (++requestId).ToString() });
            }
        }
        else code = 404;
    }
    else if (method == "GET" && p.Length == 2 && p[0] == "files" && data["files"]?[p[1]] is JsonNode file)
        reply = Ok(new JsonObject { ["base64"] = (string)file });
    else code = 404;

    ctx.Response.StatusCode = code;
    byte[] bytes = Encoding.UTF8.GetBytes((reply ?? new JsonObject { ["status"] = "error", ["code"] = code }).ToJsonString());
    ctx.Response.ContentType = "application/json; charset=utf-8";
    ctx.Response.OutputStream.Write(bytes);
    ctx.Response.Close();
}
