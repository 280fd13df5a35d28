// Stands in for the backend's mobile service: every method CyneRex.Server.ObbezoServer calls, sent
// as "json_input={methodName, methodParams:[{k, v | values}]}" with the session in X-Bearer, and
// answered {"error":0,"results":...} or {"error":1,"error_code","error_desc"} from the state kept
// here (sessions, workers, access log, punches, registered pictures).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Stubs.Server
{
    internal class ApiError : Exception
    {
        public string Code { get; }
        public string Detail { get; }
        public ApiError(string code, string detail = null) : base(code) { (Code, Detail) = (code, detail); }
    }

    internal class Call
    {
        public string Method { get; init; }
        public string BaseUrl { get; set; }
        public bool English { get; set; }
        public Dictionary<string, JsonNode> Args { get; } = new(StringComparer.OrdinalIgnoreCase);

        public string Get(string key) => Args.TryGetValue(key, out var node) && node is JsonValue ? node.ToString() : null;
        public string Need(string key) => Get(key) is string value && value.Trim().Length > 0 ? value : throw new ApiError("WRONG_DATASET", key);

        /// <summary>
        /// The rows of a "values" argument: arrays of {k, v}.
        /// </summary>
        public Dictionary<string, string>[] Rows(string key)
            => (Args.TryGetValue(key, out var node) ? node as JsonArray : null)?.OfType<JsonArray>()
                .Select(row => row.OfType<JsonObject>().Where(f => f["k"] is JsonValue)
                    .GroupBy(f => f["k"].ToString()).ToDictionary(g => g.Key, g => (g.Last()["v"] as JsonValue)?.ToString()))
                .ToArray() is { Length: > 0 } rows ? rows : throw new ApiError("WRONG_DATASET", key);
    }

    internal class Session
    {
        public string Key { get; init; }
        public SeedUser User { get; init; }
        /// <summary>
        /// Per site, the change count the user's last site details download had seen.
        /// </summary>
        public Dictionary<string, long> Seen { get; } = new();
    }

    internal record Access(string Site, string Cod, bool Entering, bool Granted, DateTimeOffset Time, string By, byte[] Photo);
    internal record Punch(string User, string Cod, int Estado, DateTimeOffset Time, double? Lat, double? Long);

    internal class Backend
    {
        private static readonly JsonSerializerOptions Output = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly Dictionary<string, (string es, string en)> Messages = new()
        {
            ["WRONG_DATASET"] = ("Datos de la petición incorrectos", "Wrong request data"),
            ["UNKNOWN_METHOD"] = ("Método desconocido", "Unknown method"),
            ["LOGIN_FAILED"] = ("Usuario o contraseña incorrectos", "Wrong user name or password"),
            ["INVALID_SESSION"] = ("Sesión no válida o caducada", "Invalid or expired session"),
            ["INVALID_MENU"] = ("Menú no válido para este usuario", "Invalid menu for this user"),
            ["WRONG_ROLE"] = ("Operación no disponible para este usuario", "Operation not available for this user"),
            ["USER_NOT_FOUND"] = ("Usuario desconocido", "Unknown user"),
            ["UNKNOWN_SITE"] = ("Obra desconocida", "Unknown site"),
            ["UNKNOWN_CODE"] = ("Código no encontrado", "Code not found"),
            ["NO_DATA"] = ("Sin datos para esta empresa", "No data for this company"),
            ["PHOTO_REQUIRED"] = ("Falta la foto", "The photo is missing"),
            ["FACE_NOT_RECOGNIZED"] = ("Rostro no reconocido", "Face not recognized"),
        };
        private static readonly Dictionary<int, (string es, string en)> PunchCaptions = new()
        {
            [1] = ("Entrada", "Entering"),
            [2] = ("Salida", "Leaving"),
            [3] = ("Fichaje", "Punching"),
            [0] = ("Relevo", "Relieving"),
        };

        private readonly object sync = new();
        private readonly Seed seed;
        private readonly Dictionary<string, Session> sessions = new();
        private readonly List<Access> accessLog = new();
        private readonly List<Punch> punches = new();
        private readonly List<string> passwordResets = new();
        private readonly List<string> notifications = new();
        private readonly Dictionary<Dictionary<string, string>, byte[]> faces = new();
        private readonly Dictionary<string, byte[]> profilePictures = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Change count of each worker that changed since the start; the seeded ones count 0.
        /// </summary>
        private readonly Dictionary<Dictionary<string, string>, long> changes = new();
        private long changeCount;
        private readonly Dictionary<string, Func<Call, Session, JsonNode>> sessionMethods;

        public TextWriter Log { get; set; }

        public Backend(Seed seed)
        {
            this.seed = seed;
            sessionMethods = new()
            {
                ["get_config_file"] = (c, s) => ConfigFile(s, timeMenu: false),
                ["get_config_file_time"] = (c, s) => ConfigFile(s, timeMenu: true),
                ["autocomplete_empresa"] = (c, s) => Companies(s),
                ["get_filters_for_menu"] = (c, s) => SiteFilters(s),
                ["autocomplete"] = SiteList,
                ["submit_filters_form"] = (c, s) => SiteDetails(s, Site(s, c.Need("obra_id")), full: c.Get("for") != "0"),
                ["submit_filters_form_time"] = (c, s) => c.Get("empresa_id") is string company
                    ? CompanyDetails(s, company, c.BaseUrl)
                    : SiteDetails(s, Site(s, s.User.Sites.FirstOrDefault() ?? throw new ApiError("WRONG_ROLE")), full: true),
                ["enviar_datos"] = SiteAccessReport,
                ["enviar_datos_time"] = (c, s) => s.User.Tam == 2 ? PunchTime(c, s) : LogAccess(c, s),
                ["submit_photo_time"] = (c, s) => { profilePictures[s.User.Name] = Picture(c.Need("foto")); return null; },
                ["get_detail_time"] = UserLog,
                ["subir_foto_rek"] = RegisterFace,
                ["reconocer_rostro"] = Recognize,
            };
        }

        public string Handle(string body, string bearer, string language, string baseUrl)
        {
            var english = !string.Equals(language, "es", StringComparison.OrdinalIgnoreCase);
            string method = null;
            try
            {
                var call = Parse(body);
                method = call.Method;
                call.BaseUrl = baseUrl;
                call.English = english;
                JsonNode results;
                lock (sync)
                {
                    results = call.Method switch
                    {
                        "login" => Login(call),
                        "logout" => Logout(call, bearer),
                        "recuperar_psw" => ForgotPassword(call),
                        "autoUpdate" => new JsonObject { ["AutoUpdate"] = seed.AutoUpdate?.DeepClone() },
                        _ when sessionMethods.TryGetValue(call.Method, out var run) => WithSession(call, bearer, run),
                        _ => throw new ApiError("UNKNOWN_METHOD", call.Method)
                    };
                }
                Log?.WriteLine($"{method}: ok");
                var reply = new JsonObject { ["error"] = 0 };
                if (results != null) reply["results"] = results;
                return reply.ToJsonString(Output);
            }
            catch (ApiError e)
            {
                Log?.WriteLine($"{method ?? "?"}: {e.Code} {e.Detail}");
                var message = english ? Messages[e.Code].en : Messages[e.Code].es;
                return new JsonObject
                {
                    ["error"] = 1,
                    ["error_code"] = e.Code,
                    ["error_desc"] = e.Detail == null ? message : $"{message}: {e.Detail}"
                }.ToJsonString(Output);
            }
        }

        private static Call Parse(string body)
        {
            var text = body ?? string.Empty;
            if (text.StartsWith("json_input=", StringComparison.OrdinalIgnoreCase)) text = text.Substring(11);
            // The field is form-encoded, as the app sends it.
            text = WebUtility.UrlDecode(text);
            JsonObject root;
            try { root = JsonNode.Parse(text, new JsonNodeOptions { PropertyNameCaseInsensitive = true }) as JsonObject; }
            catch (JsonException) { root = null; }

            var call = new Call { Method = (root?["methodName"] as JsonValue)?.ToString() ?? throw new ApiError("WRONG_DATASET", "methodName") };
            if (root["methodParams"] is JsonArray parameters)
            {
                foreach (var p in parameters.OfType<JsonObject>())
                {
                    if (p["k"] is JsonValue k) call.Args[k.ToString()] = p["v"] ?? p["values"];
                }
            }
            return call;
        }

        private JsonNode WithSession(Call call, string bearer, Func<Call, Session, JsonNode> run)
        {
            var key = bearer ?? call.Get("sesionid") ?? call.Get("clave_de_sesion");
            if (key == null || !sessions.TryGetValue(key, out var session)) throw new ApiError("INVALID_SESSION");
            var menu = call.Get("clave_de_menu") ?? call.Get("menu");
            if (menu != null && menu != session.User.MenuKey) throw new ApiError("INVALID_MENU", menu);
            return run(call, session);
        }

        private JsonNode Login(Call call)
        {
            var name = call.Get("username")?.Trim();
            var user = seed.Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
            if (user == null || user.Password != call.Get("password")) throw new ApiError("LOGIN_FAILED");

            var session = new Session { Key = NewKey(), User = user };
            sessions.Add(session.Key, session);
            return new JsonObject { ["clave_de_sesion"] = session.Key, ["tam"] = user.Tam, ["auth_mtw"] = NewKey() };
        }

        private JsonNode Logout(Call call, string bearer)
        {
            if (!sessions.Remove(call.Get("clave") ?? bearer ?? string.Empty)) throw new ApiError("INVALID_SESSION");
            return null;
        }

        private JsonNode ForgotPassword(Call call)
        {
            var name = call.Need("usu").Trim();
            var user = seed.Users.FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase)) ?? throw new ApiError("USER_NOT_FOUND", name);
            passwordResets.Add(user.Name);
            return null;
        }

        /// <summary>
        /// Role 0 reads its menus with get_config_file, the others with get_config_file_time.
        /// </summary>
        private static JsonNode ConfigFile(Session session, bool timeMenu)
        {
            if ((session.User.Tam != 0) != timeMenu) throw new ApiError("WRONG_ROLE");
            return new JsonObject { ["menus"] = new JsonArray(session.User.Menu.DeepClone()) };
        }

        private JsonNode Companies(Session session)
            => new JsonArray(session.User.Companies
                .Select(c => (JsonNode)new JsonObject { ["v"] = c["id"], ["desc"] = seed.Companies.FirstOrDefault(e => e.Id == c["id"])?.Name })
                .ToArray());

        private JsonNode CompanyDetails(Session session, string companyId, string baseUrl)
        {
            var user = session.User;
            var entry = user.Companies.FirstOrDefault(c => c["id"] == companyId) ?? throw new ApiError("NO_DATA", companyId);
            var details = new Dictionary<string, string>
            {
                ["cod"] = entry["cod"],
                ["elem"] = entry["elem"],
                ["ide"] = user.Ide,
                ["suj"] = user.Suj,
                ["agrupador_id"] = entry["agrupador_id"],
                ["desc_agrupador"] = entry["desc_agrupador"]
            };
            if (profilePictures.ContainsKey(user.Name)) details["url"] = $"{baseUrl}/fotos/{Uri.EscapeDataString(user.Name)}";
            return new JsonObject
            {
                ["texto_menu"] = seed.Companies.FirstOrDefault(e => e.Id == companyId)?.Name,
                ["add_to_lecturas"] = "empresa_id:" + companyId,
                ["results"] = KeyValues(details)
            };
        }

        private static JsonNode SiteFilters(Session session)
        {
            if (session.User.Sites.Count == 0) throw new ApiError("WRONG_ROLE");
            return new JsonObject
            {
                ["next_step_form"] = new JsonObject
                {
                    ["campos"] = new JsonArray(new JsonObject { ["k"] = "obra_id", ["label"] = "Obra", ["autocomplete_method"] = "obras_usuario" })
                }
            };
        }

        /// <summary>
        /// maskcode is a URL-encoded LIKE pattern ('%' any text); text without '%' is looked for
        /// anywhere in the site name.
        /// </summary>
        private JsonNode SiteList(Call call, Session session)
        {
            if (call.Need("autocomplete_key") != "obras_usuario") throw new ApiError("WRONG_DATASET", "autocomplete_key");
            var mask = WebUtility.UrlDecode(call.Get("maskcode") ?? "%%");
            if (!mask.Contains('%')) mask = "%" + mask + "%";
            // Only '%' acts as a wildcard here: '_', which in SQL LIKE stands for any single
            // character, is matched literally, so a maskcode of "a_c" becomes "%a_c%" and finds
            // only names that contain that exact text.
            var pattern = new Regex("^" + string.Join(".*", mask.Split('%').Select(Regex.Escape)) + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return new JsonArray(session.User.Sites.Select(id => seed.Sites.First(s => s.Id == id))
                .Where(s => pattern.IsMatch(s.Name))
                .Select(s => (JsonNode)new JsonObject { ["v"] = s.Id, ["desc"] = s.Name })
                .ToArray());
        }

        private SeedSite Site(Session session, string siteId)
            => session.User.Sites.Contains(siteId) ? seed.Sites.First(s => s.Id == siteId) : throw new ApiError("UNKNOWN_SITE", siteId);

        /// <summary>
        /// results[0] holds the site's groups and results[1] its workers: all of them for a full
        /// download, else those changed since this session's last download of the site.
        /// </summary>
        private JsonNode SiteDetails(Session session, SeedSite site, bool full)
        {
            var seen = full || !session.Seen.TryGetValue(site.Id, out var count) ? -1 : count;
            session.Seen[site.Id] = changeCount;
            return new JsonObject
            {
                ["texto_menu"] = site.Name,
                ["add_to_lecturas"] = "obra_id:" + site.Id,
                ["rek"] = site.Rek,
                ["temp"] = site.Temp,
                ["temp_obligatoria"] = site.Temp_obligatoria,
                ["estadosdocs"] = KeyValues(seed.Estadosdocs),
                ["tipodocs"] = KeyValues(seed.Tipodocs),
                ["results"] = new JsonArray(
                    new JsonArray(site.Groups.Select(g => (JsonNode)KeyValues(g)).ToArray()),
                    new JsonArray(site.Workers.Where(w => changes.GetValueOrDefault(w) > seen).Select(w => (JsonNode)KeyValues(w)).ToArray()))
            };
        }

        private (SeedSite site, Dictionary<string, string> worker) Worker(Session session, string cod, string siteId = null)
            => session.User.Sites.Where(id => siteId == null || id == siteId)
                .Select(id => seed.Sites.First(s => s.Id == id))
                .SelectMany(s => s.Workers.Where(w => string.Equals(w.GetValueOrDefault("cod"), cod?.Trim(), StringComparison.OrdinalIgnoreCase)).Select(w => (s, w)))
                .FirstOrDefault() is var (site, worker) && worker != null ? (site, worker) : throw new ApiError("UNKNOWN_CODE", cod);

        /// <summary>
        /// Role 0 report: the app has decided the direction and the grant of each row.
        /// </summary>
        private JsonNode SiteAccessReport(Call call, Session session)
        {
            var accesses = call.Rows("campos_a_enviar").Select(row =>
            {
                var siteId = row.GetValueOrDefault("obra") ?? throw new ApiError("WRONG_DATASET", "obra");
                Site(session, siteId);
                var (site, worker) = Worker(session, row.GetValueOrDefault("cod"), siteId);
                return (site, worker, entering: row.GetValueOrDefault("direccion_lectura") == "entrada",
                    granted: row.GetValueOrDefault("resultado_lectura_codigo") == "allow", time: Time(row.GetValueOrDefault("fechahora_lectura")));
            }).ToList();
            accesses.ForEach(a => Record(a.site, a.worker, a.entering, a.granted, a.time, session, null));
            return null;
        }

        /// <summary>
        /// Role 0/1 access by code: the worker at one of the user's sites enters or leaves.
        /// </summary>
        private JsonNode LogAccess(Call call, Session session)
        {
            var row = call.Rows("campos_a_enviar")[0];
            var (site, worker) = Worker(session, row.GetValueOrDefault("cod"));
            var photo = row.GetValueOrDefault("foto") is string foto ? Picture(foto) : null;
            if (photo == null && session.User.Menu["campos_a_enviar_de_vuelta"]?.AsArray().Any(f => f?.ToString() == "foto") == true)
                throw new ApiError("PHOTO_REQUIRED");
            return Pass(session, site, worker, Time(row.GetValueOrDefault("hora")), Confirmation(row.GetValueOrDefault("confaux")), photo);
        }

        private JsonNode RegisterFace(Call call, Session session)
        {
            var (site, worker) = Worker(session, call.Need("codigo"));
            faces[worker] = Picture(call.Need("foto"));
            return new JsonObject { ["cod"] = worker["cod"] };
        }

        /// <summary>
        /// Facial recognition is not rebuilt: a photo is the worker whose registered picture has
        /// the same bytes.
        /// </summary>
        private JsonNode Recognize(Call call, Session session)
        {
            var site = Site(session, call.Need("empresa_id"));
            var photo = Picture(call.Need("foto"));
            var worker = site.Workers.FirstOrDefault(w => faces.TryGetValue(w, out var face) && face.AsSpan().SequenceEqual(photo))
                ?? throw new ApiError("FACE_NOT_RECOGNIZED");
            return Pass(session, site, worker, Time(call.Get("hora")), Confirmation(call.Get("confaux")), photo);
        }

        /// <summary>
        /// Entering and leaving alternate per worker and site. Leaving asks for confirmation first
        /// (pedir_confirmacion); confaux 1 then leaves, 2 stays inside and logs nothing.
        /// </summary>
        private JsonNode Pass(Session session, SeedSite site, Dictionary<string, string> worker, DateTimeOffset time, int? confirmation, byte[] photo)
        {
            var inside = accessLog.LastOrDefault(a => a.Granted && a.Site == site.Id && a.Cod == worker["cod"])?.Entering == true;
            var ask = inside && confirmation is not (1 or 2);
            if (!ask && confirmation != 2) Record(site, worker, !inside, true, time, session, photo);
            return new JsonObject
            {
                ["direccion_lectura"] = inside && confirmation != 2 ? 2 : 1,
                ["cod"] = worker["cod"],
                ["pedir_confirmacion"] = ask ? 1 : 0
            };
        }

        private void Record(SeedSite site, Dictionary<string, string> worker, bool entering, bool granted, DateTimeOffset time, Session session, byte[] photo)
        {
            accessLog.Add(new Access(site.Id, worker["cod"], entering, granted, time, session.User.Name, photo));
            if (photo != null) Log?.WriteLine($"foto {worker["cod"]}: {photo.Length} bytes");
            worker["f_ult_lec"] = time.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            changes[worker] = ++changeCount;
        }

        /// <summary>
        /// Role 2 punch for one of the user's company codes; estado 1 entering, 2 leaving,
        /// 3 punching, 0 relieving.
        /// </summary>
        private JsonNode PunchTime(Call call, Session session)
        {
            var row = call.Rows("campos_a_enviar")[0];
            var cod = row.GetValueOrDefault("cod");
            if (!session.User.Companies.Any(c => c["cod"] == cod)) throw new ApiError("UNKNOWN_CODE", cod);
            if (!int.TryParse(row.GetValueOrDefault("estado"), out var estado) || !PunchCaptions.ContainsKey(estado)) throw new ApiError("WRONG_DATASET", "estado");
            punches.Add(new Punch(session.User.Name, cod, estado, Time(row.GetValueOrDefault("fechahora_lectura")), Number(row.GetValueOrDefault("lat")), Number(row.GetValueOrDefault("long"))));
            return null;
        }

        /// <summary>
        /// The role 2 user's punches from desde to hasta (days, both included), and the last one
        /// as the current state.
        /// </summary>
        private JsonNode UserLog(Call call, Session session)
        {
            if (session.User.Tam != 2) throw new ApiError("WRONG_ROLE");
            DateTime? Day(string key) => call.Get(key) is string day
                ? (DateTime.TryParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : throw new ApiError("WRONG_DATASET", key))
                : null;
            var (from, to) = (Day("desde"), Day("hasta"));
            var own = punches.Where(p => p.User == session.User.Name).OrderBy(p => p.Time).ToList();
            var result = new JsonObject
            {
                ["log"] = new JsonArray(own.Where(p => (from == null || p.Time.Date >= from) && (to == null || p.Time.Date <= to))
                    .Select(p => (JsonNode)new JsonObject
                    {
                        ["tipo"] = Caption(p.Estado, call.English),
                        ["dia"] = p.Time.UtcDateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                        ["hora"] = p.Time.UtcDateTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture),
                        ["horaoffset"] = p.Time.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture),
                        ["estado"] = p.Estado
                    }).ToArray())
            };
            if (own.LastOrDefault() is Punch last)
            {
                result["actual"] = new JsonObject
                {
                    ["tipo"] = Caption(last.Estado, call.English),
                    ["datetime"] = last.Time.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                    ["estado"] = last.Estado
                };
            }
            return result;
        }

        private static string Caption(int estado, bool english) => english ? PunchCaptions[estado].en : PunchCaptions[estado].es;

        /// <summary>
        /// The /wstime message "code###operation": code is the worker's cod without its first
        /// letter read in base 36, and the bearer the worker's ide in base 64. It is answered with
        /// itself once matched to a worker.
        /// </summary>
        public string Notify(string bearer, string message)
        {
            lock (sync)
            {
                var parts = message.Split("###");
                string ide = null;
                try { ide = Encoding.ASCII.GetString(Convert.FromBase64String(bearer ?? string.Empty)); } catch (FormatException) { }
                var worker = parts.Length == 2 && long.TryParse(parts[0], out var code) && int.TryParse(parts[1], out _)
                    ? seed.Sites.SelectMany(s => s.Workers).FirstOrDefault(w => string.Equals(w.GetValueOrDefault("ide"), ide, StringComparison.OrdinalIgnoreCase)
                        && Base36(w.GetValueOrDefault("cod")?.Substring(1).Trim('.', ',')) == code)
                    : null;
                if (worker == null) return "ERROR###" + message;
                notifications.Add($"{worker["cod"]}###{parts[1]}");
                Log?.WriteLine($"wstime: {worker["cod"]} {parts[1]}");
                return message;
            }
        }

        public byte[] ProfilePicture(string userName)
        {
            lock (sync) return profilePictures.GetValueOrDefault(userName);
        }

        private static long? Base36(string text)
        {
            long value = 0;
            foreach (var c in (text ?? string.Empty).ToUpperInvariant())
            {
                var digit = char.IsAsciiDigit(c) ? c - '0' : c is >= 'A' and <= 'Z' ? c - 'A' + 10 : -1;
                if (digit < 0) return null;
                value = value * 36 + digit;
            }
            return text?.Length > 0 ? value : null;
        }

        private static JsonArray KeyValues(IEnumerable<KeyValuePair<string, string>> pairs)
            => new JsonArray(pairs.Select(p => (JsonNode)new JsonObject { ["k"] = p.Key, ["v"] = p.Value }).ToArray());

        /// <summary>
        /// Image data comes as base 64 with '-' and '_' for '+' and '/'.
        /// </summary>
        private static byte[] Picture(string data)
        {
            // Convert.FromBase64String still needs the '=' padding, so data in the URL-safe
            // alphabet that arrives without padding is refused here as WRONG_DATASET rather than
            // decoded.
            try { return Convert.FromBase64String(data.Replace('-', '+').Replace('_', '/')); }
            catch (FormatException) { throw new ApiError("WRONG_DATASET", "foto"); }
        }

        /// <summary>
        /// Times come as ISO 8601 (a trailing 'z' for UTC); without one the server's clock counts.
        /// </summary>
        private static DateTimeOffset Time(string text)
        {
            if (text == null) return DateTimeOffset.Now;
            if (text.EndsWith('z')) text = text.Substring(0, text.Length - 1) + "Z";
            return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time) ? time : throw new ApiError("WRONG_DATASET", text);
        }

        private static int? Confirmation(string text) => int.TryParse(text, out var value) ? value : null;

        private static double? Number(string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null;

        private static string NewKey() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    }
}
