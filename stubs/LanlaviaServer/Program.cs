// Stand-in for the Lanlavia server, for running and testing the syroNex app on this machine.
// An HTTP server on http://localhost:PORT/ (System.Net.HttpListener) that answers the app's calls
// from the data file: login, the user's fleets and groups, and the over-the-air unit commands.
// Usage: LanlaviaServer [--port N (5080)] [--data FILE (data.json beside the dll)]. Runs until killed.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using x_commonLanlavia;

namespace LanlaviaServer
{
    /// <summary>
    /// Loads the data once, then hands each request to a thread-pool task: serve reads the body,
    /// route picks a handler by method and path after resolving the bearer token, and any exception
    /// becomes a 500 carrying only its message. Tokens from login are 32 lowercase hex characters.
    /// A unit call is checked in order for token, known command, JSON object, a GroupId in the
    /// user's fleets and a known SparatId. Tokens, ZON entries and started BITs are shared across
    /// tasks under _gate; get_bit_status reports no bit info until perform_bit, and delete_zon_unit
    /// forgets that run.
    /// </summary>
    public static class Program
    {
        private static readonly string[] Commands =
        {
            "add_zon_unit", "delete_zon_unit", "validate_connection", "validate_gps",
            "perform_bit", "get_bit_status", "sleep", "trace",
        };

        private static ServerData _data;
        // Kept in memory only: token -> user, units in ZON (SparatId -> BatteryId), units whose BIT ran.
        private static readonly Dictionary<string, UserData> _tokens = new Dictionary<string, UserData>();
        private static readonly Dictionary<string, string> _zon = new Dictionary<string, string>();
        private static readonly HashSet<string> _bitRun = new HashSet<string>();
        private static readonly object _gate = new object();

        private readonly record struct Reply(int Status, string ContentType, string Body)
        {
            public static Reply Text(int status, string text) => new Reply(status, "text/plain; charset=utf-8", text);
            public static Reply Json<T>(int status, T obj) => new Reply(status, "application/json; charset=utf-8", toJson(obj));
            public static Reply Refused(int status, string message) => Json(status, new BaseResponse { Success = false, Message = message });
        }

        public static int Main(string[] args)
        {
            int port = 5080;
            string dataFile = Path.Combine(AppContext.BaseDirectory, "data.json");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length && int.TryParse(args[i + 1], out port)) i++;
                else if (args[i] == "--data" && i + 1 < args.Length) dataFile = args[++i];
                else { Console.Error.WriteLine("usage: LanlaviaServer [--port N] [--data FILE]"); return 2; }
            }

            try
            {
                _data = ServerData.Load(dataFile);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"cannot read {dataFile}: {e.Message}");
                return 1;
            }
            string prefix = $"http://localhost:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            try
            {
                listener.Start();
            }
            catch (HttpListenerException e)
            {
                Console.Error.WriteLine($"cannot listen on {prefix}: {e.Message}");
                return 1;
            }
            Console.WriteLine($"listening on {prefix}");
            Console.Out.Flush();

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Task.Run(() => serve(context));
            }
        }

        private static void serve(HttpListenerContext context)
        {
            Reply reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                reply = route(context.Request, body);
            }
            catch (Exception e)
            {
                reply = Reply.Text(500, e.Message);
            }
            // One line a request, so a run's calls can be followed in their order.
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {reply.Status}");
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
            context.Response.StatusCode = reply.Status;
            context.Response.ContentType = reply.ContentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static Reply route(HttpListenerRequest request, string body)
        {
            string method = request.HttpMethod;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            UserData user = userOf(request.Headers["Authorization"]);

            if (method == "POST" && path == "/api/login") return login(body);
            if (method == "GET" && path == "/api/fleets") return fleets(user);
            if (method == "GET" && path == "/api/groups") return groups(user, request.QueryString["fleetId"]);
            if (method == "POST" && path.StartsWith("/api/unit/")) return unit(user, path.Substring("/api/unit/".Length), body);
            return Reply.Text(404, $"No route for {method} {path}");
        }

        #region Login, fleets, groups

        private static Reply login(string body)
        {
            if (!tryParse(body, out JsonElement request))
                return Reply.Json(400, new LoginResponse { Success = false, Message = "The request body is not a JSON object" });
            string username = text(request, "Username"), password = text(request, "Password"), appVersion = text(request, "AppVersion");

            if (!Version.TryParse(appVersion, out Version version) || version < Version.Parse(_data.LowestSupportedVersion))
                return Reply.Json(200, new LoginResponse
                {
                    Success = false,
                    IsVersionSupported = false,
                    Message = $"App version {appVersion} is no longer supported, the lowest supported version is {_data.LowestSupportedVersion}",
                });

            UserData user = _data.Users.FirstOrDefault(u => u.Username == username);
            if (user == null || user.Password != password)
                return Reply.Json(200, new LoginResponse { Success = false, Message = "Wrong username or password" });
            if (user.PasswordExpired)
                return Reply.Json(200, new LoginResponse { Success = false, IsPasswordExpired = true, Message = $"The password of {username} has expired" });

            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            lock (_gate) _tokens[token] = user;
            return Reply.Json(200, new LoginResponse { Success = true, Token = token, Message = $"Welcome {username}" });
        }

        private static Reply fleets(UserData user)
        {
            if (user == null) return Reply.Refused(401, "Missing or unknown token, please log in");
            var list = new LanlaviaFleetList();
            foreach (FleetData fleet in _data.Fleets.Where(f => user.Fleets.Contains(f.Id)))
                list.Fleets.Add(new FleetObject { Id = fleet.Id, Name = fleet.Name });
            return Reply.Json(200, list);
        }

        private static Reply groups(UserData user, string fleetIdText)
        {
            if (user == null) return Reply.Refused(401, "Missing or unknown token, please log in");
            if (!int.TryParse(fleetIdText, out int fleetId)) return Reply.Refused(400, $"fleetId '{fleetIdText}' is not a number");
            FleetData fleet = _data.Fleets.FirstOrDefault(f => f.Id == fleetId);
            if (fleet == null || !user.Fleets.Contains(fleetId)) return Reply.Refused(403, $"Fleet {fleetId} is not one of the fleets of {user.Username}");

            // Groups come out of a table with "name" and "id" columns, as the real server reads them.
            var table = new DataTable("groups");
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("id", typeof(int));
            foreach (GroupData group in fleet.Groups)
                table.Rows.Add(group.Name, group.Id);
            var list = new LanlaviaGroupList();
            foreach (DataRow row in table.Rows)
                list.Groups.Add(new LanlaviaGroup(row));
            return Reply.Json(200, list);
        }

        #endregion

        #region Unit commands

        private static Reply unit(UserData user, string cmd, string body)
        {
            if (user == null) return Reply.Text(401, "Missing or unknown token, please log in");
            if (!Commands.Contains(cmd)) return Reply.Text(404, $"Unknown command {cmd}");
            if (!tryParse(body, out JsonElement request)) return Reply.Text(400, "The request body is not a JSON object");
            string unitId = text(request, "SparatId"), batteryId = text(request, "BatteryId");
            int groupId = request.TryGetProperty("GroupId", out JsonElement g) && g.ValueKind == JsonValueKind.Number && g.TryGetInt32(out int id) ? id : -1;

            bool groupIsUsers = _data.Fleets.Where(f => user.Fleets.Contains(f.Id)).Any(f => f.Groups.Any(x => x.Id == groupId));
            if (!groupIsUsers) return Reply.Text(403, $"Group {groupId} is not in the fleets of {user.Username}");
            UnitData unit = _data.Units.FirstOrDefault(u => u.SparatId == unitId);
            if (unit == null) return Reply.Text(404, $"Unit {unitId} is not known");

            lock (_gate)
            {
                switch (cmd)
                {
                    case "add_zon_unit":
                        if (_zon.ContainsKey(unitId)) return Reply.Text(200, $"Unit {unitId} is already in ZON");
                        _zon[unitId] = batteryId;
                        return Reply.Text(200, "Added New Unit");
                    case "delete_zon_unit":
                        if (!_zon.Remove(unitId)) return Reply.Text(404, $"Unit {unitId} is not in ZON");
                        _bitRun.Remove(unitId);
                        return Reply.Text(200, $"Unit {unitId} was removed from ZON");
                    case "validate_connection":
                        return Reply.Text(200, unit.Online ? $"true Unit {unitId} is online" : $"false Unit {unitId} is offline");
                    case "validate_gps":
                        return Reply.Text(200, unit.GpsFix ? $"true Unit {unitId} has a GPS fix" : $"false Unit {unitId} has no GPS fix");
                    case "perform_bit":
                        _bitRun.Add(unitId);
                        return Reply.Text(200, $"Built in test started for unit {unitId}");
                    case "get_bit_status":
                        if (!_bitRun.Contains(unitId)) return Reply.Text(200, $"false Unit {unitId} no bit info");
                        return Reply.Text(200, unit.BitPasses ? $"true Unit {unitId} BIT passed" : $"true Unit {unitId} BIT failed");
                    case "sleep":
                        return Reply.Text(200, $"Unit {unitId} is going to sleep mode");
                    default: // trace
                        return Reply.Text(200, $"Trace record added for unit {unitId} with battery {batteryId}");
                }
            }
        }

        #endregion

        #region Helpers

        private static UserData userOf(string authorization)
        {
            const string scheme = "Bearer ";
            if (authorization == null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)) return null;
            lock (_gate)
                return _tokens.TryGetValue(authorization.Substring(scheme.Length).Trim(), out UserData user) ? user : null;
        }

        private static bool tryParse(string body, out JsonElement root)
        {
            try
            {
                root = JsonDocument.Parse(body).RootElement;
                return root.ValueKind == JsonValueKind.Object;
            }
            catch (JsonException)
            {
                root = default;
                return false;
            }
        }

        private static string text(JsonElement obj, string name) =>
            obj.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : string.Empty;

        private static string toJson<T>(T obj)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        #endregion
    }
}
