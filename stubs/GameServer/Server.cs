// Stands in for the game's server: one HttpListener on 127.0.0.1, one dispatcher routing by method and path prefix.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer;

/// <summary>
/// The server stand-in. Every answer is 200 with a JSON body (refusals carry "error"), and echoes
/// X-CS-AUTH and SET-COOKIE as the client expects.
/// </summary>
public sealed partial class Server : IDisposable
{
	private readonly HttpListener listener = new HttpListener();
	private readonly List<Route> routes = new List<Route>();
	private readonly Store store;
	private readonly JObject dataset;
	private readonly JObject parameters;
	// Session tokens handed out on /auth (sent back in X-CS-Auth) and their players.
	private readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
	private Thread thread;

	public int Port { get; private set; }
	public string Url { get { return "http://127.0.0.1:" + Port; } }
	public string DataFile { get { return store.File; } }

	/// <summary>How long after his client's last call a player counts as online (not to be attacked).</summary>
	public int OnlineSeconds { get; set; } = 60;

	/// <summary>Where each handled call is reported (method, path, body length); null for none.</summary>
	public Action<string> Log { get; set; }

	private Server(string dataFile)
	{
		store = new Store(dataFile);
		dataset = LoadShipped("dataset.json");
		parameters = LoadShipped("parameters.json");
		AddAccountRoutes();
		AddBaseRoutes();
		AddArmyRoutes();
		AddProgressRoutes();
		AddBattleRoutes();
		AddSocialRoutes();
		AddShopRoutes();
		routes.Sort((a, b) => b.Prefix.Length.CompareTo(a.Prefix.Length));
	}

	/// <summary>Starts listening on 127.0.0.1:port (0 picks a free port), with saved state in dataFile.</summary>
	public static Server Start(int port, string dataFile)
	{
		Server server = new Server(dataFile);
		server.Port = port != 0 ? port : FreePort();
		server.listener.Prefixes.Add(server.Url + "/");
		server.listener.Start();
		server.thread = new Thread(server.Listen) { IsBackground = true, Name = "GameServer" };
		server.thread.Start();
		return server;
	}

	public void Stop()
	{
		if (!listener.IsListening)
			return;
		listener.Stop();
		listener.Close();
	}

	public void Dispose()
	{
		Stop();
	}

	private static int FreePort()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		return port;
	}

	private static JObject LoadShipped(string name)
	{
		string[] places = { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(Server).Assembly.Location) ?? "", Directory.GetCurrentDirectory() };
		foreach (string dir in places)
		{
			string file = Path.Combine(dir, name);
			if (System.IO.File.Exists(file))
				return (JObject)Store.Parse(System.IO.File.ReadAllText(file));
		}
		throw new FileNotFoundException("The server's " + name + " is not beside it", name);
	}

	private void Listen()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			// One at a time, in the order they arrive: two saves of one record apply in the order sent.
			Answer(context);
		}
	}

	private void Answer(HttpListenerContext context)
	{
		HttpListenerRequest request = context.Request;
		HttpListenerResponse response = context.Response;
		string body;
		Call call = null;
		try
		{
			call = Call.Read(request);
			lock (store)
			{
				SettleLeagues();
				Seen(call.Token);
				body = Dispatch(call);
				if (store.Dirty)
					store.Save();
			}
		}
		catch (Exception e)
		{
			body = Error(e.Message).ToString(Formatting.None);
		}
		if (Log != null)
			Log(request.HttpMethod + " " + request.RawUrl + " -> " + (body.Length > 200 ? body.Substring(0, 200) + "..." : body));

		string token = call?.NewToken ?? call?.Token;
		if (string.IsNullOrEmpty(token))
			token = Store.NewId();
		try
		{
			response.AddHeader("X-CS-AUTH", "success=" + token);
			string cookie = request.Headers["COOKIE"];
			response.AddHeader("SET-COOKIE", string.IsNullOrEmpty(cookie) ? "session=" + token : cookie);
			response.StatusCode = 200;
			response.ContentType = "application/json; charset=utf-8";
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}
		catch (Exception)
		{
			// The client went away, or the server was stopped.
		}
	}

	/// <summary>Finds the longest route prefix matching the path (and method) and runs it.</summary>
	private string Dispatch(Call call)
	{
		foreach (Route route in routes)
		{
			if (route.Method != null && route.Method != call.Method)
				continue;
			if (call.Path != route.Prefix && !call.Path.StartsWith(route.Prefix + "/", StringComparison.Ordinal))
				continue;
			string rest = call.Path.Substring(route.Prefix.Length).Trim('/');
			call.Args = rest.Length == 0 ? Array.Empty<string>() : rest.Split('/').Select(Uri.UnescapeDataString).ToArray();
			if (call.Method == "POST")
				store.Dirty = true;
			object result = route.Handler(call);
			if (result == null)
				return "{}";
			if (result is string text)
				return text;
			return ((JToken)result).ToString(Formatting.None);
		}
		return Error("unknown path " + call.Path).ToString(Formatting.None);
	}

	/// <summary>Notes when the player of a session token last called.</summary>
	private void Seen(string token)
	{
		string pid;
		if (!string.IsNullOrEmpty(token) && sessions.TryGetValue(token, out pid) && store.Record(pid) is JObject record)
			record["last_seen"] = Now();
	}

	private void On(string method, string prefix, Func<Call, object> handler)
	{
		routes.Add(new Route(method, prefix, handler));
	}

	internal static JObject Error(string message)
	{
		return new JObject { ["error"] = message, ["message"] = message };
	}

	/// <summary>Server time in the form the client parses: yyyy-MM-ddTHH:mm:ss.fffZ.</summary>
	internal static string Date(DateTime utc)
	{
		return utc.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
	}

	internal static string Now()
	{
		return Date(DateTime.UtcNow);
	}

	private sealed record Route(string Method, string Prefix, Func<Call, object> Handler);
}

/// <summary>One client call: method, path, the arguments after the route's prefix, query, form and its "data".</summary>
internal sealed class Call
{
	public string Method;
	public string Path;
	public string[] Args = Array.Empty<string>();
	public Dictionary<string, string> Query = new Dictionary<string, string>();
	public Dictionary<string, string> Form = new Dictionary<string, string>();
	public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
	public JToken Data;
	// The session token the client sent, and a new one to hand out (set by /auth).
	public string Token;
	public string NewToken;

	public string Arg(int i)
	{
		return i < Args.Length ? Args[i] : "";
	}

	public string F(string key)
	{
		string value;
		return Form.TryGetValue(key, out value) ? value : "";
	}

	public string Q(string key)
	{
		string value;
		return Query.TryGetValue(key, out value) ? value : "";
	}

	/// <summary>A field of the "data" object (or of the form, as a string token), null when absent.</summary>
	public JToken D(string key)
	{
		if (Data is JObject o && o[key] != null)
			return o[key];
		return Form.ContainsKey(key) ? new JValue(Form[key]) : null;
	}

	internal static Call Read(HttpListenerRequest request)
	{
		Call call = new Call { Method = request.HttpMethod.ToUpperInvariant(), Path = request.Url.AbsolutePath.TrimEnd('/') };
		if (call.Path.Length == 0)
			call.Path = "/";
		ParseForm(request.Url.Query.TrimStart('?'), call.Query);
		foreach (string name in request.Headers.AllKeys)
			call.Headers[name] = request.Headers[name];
		call.Token = request.Headers["X-CS-Auth"];
		if (request.HasEntityBody)
		{
			using StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8);
			ParseForm(reader.ReadToEnd(), call.Form);
		}
		string data;
		if (call.Form.TryGetValue("data", out data) && !string.IsNullOrWhiteSpace(data))
		{
			try
			{
				call.Data = Store.Parse(data);
			}
			catch (JsonException)
			{
				call.Data = new JValue(data);
			}
		}
		return call;
	}

	private static void ParseForm(string text, Dictionary<string, string> into)
	{
		if (string.IsNullOrEmpty(text))
			return;
		foreach (string pair in text.Split('&'))
		{
			if (pair.Length == 0)
				continue;
			int eq = pair.IndexOf('=');
			string key = eq < 0 ? pair : pair.Substring(0, eq);
			string value = eq < 0 ? "" : pair.Substring(eq + 1);
			into[Unescape(key)] = Unescape(value);
		}
	}

	private static string Unescape(string s)
	{
		return Uri.UnescapeDataString(s.Replace('+', ' '));
	}
}
