// Stand-in for the game's servers, which can't be had: the analytics API that SyranexAPI talks to
// (installations, users, event batches, every request signed) and the online leaderboard that
// DBConnection reads and writes. Data is kept in memory; each request and its answer's status is
// written to the log. Run it as a program (Program.cs) or start it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;

public class GameServer : IDisposable
{
	public class Installation
	{
		public string installationGuid, userGuid, applicationGuid, deviceToken;
	}

	public class Row
	{
		public long id;
		public string name;
		public int score;
	}

	readonly HttpListener listener = new HttpListener();
	readonly string clientId, clientSecret;
	readonly TextWriter log;

	public readonly Dictionary<string, Installation> Installations = new Dictionary<string, Installation>();
	public readonly List<JsonElement> Events = new List<JsonElement>();
	public readonly Dictionary<long, Row> Rows = new Dictionary<long, Row>();

	// Rows above and below pscore that each leaderboard case asks for.
	static readonly int[,] nearCounts = { { 5, 0 }, { 0, 4 }, { 1, 3 }, { 3, 1 }, { 4, 0 }, { 2, 2 }, { 0, 5 } };

	/// <param name="prefix">the address to serve, such as http://127.0.0.1:8765/</param>
	public GameServer(string prefix, string clientId, string clientSecret, TextWriter log)
	{
		listener.Prefixes.Add(prefix);
		this.clientId = clientId;
		this.clientSecret = clientSecret;
		this.log = log;
	}

	public void Start()
	{
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public void Dispose() => listener.Close();

	// One request at a time, in the order they come.
	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			HttpListenerRequest request = context.Request;
			string body = new StreamReader(request.InputStream).ReadToEnd();
			int status;
			string answer;
			lock (this) status = Handle(request, body, context.Response, out answer);
			log.WriteLine("server: " + request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + status);
			byte[] bytes = Encoding.UTF8.GetBytes(answer);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=UTF-8";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	int Handle(HttpListenerRequest request, string body, HttpListenerResponse response, out string answer)
	{
		string path = request.Url.AbsolutePath;
		answer = "";
		if (path == "/") return 200;
		if (path.StartsWith("/leaderboard/")) return Leaderboard(path.Substring("/leaderboard/".Length), request.QueryString, out answer);
		if (!path.StartsWith("/v3/")) return 404;
		if (!SignatureValid(request, body)) return 401;

		string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
		string method = request.HttpMethod;
		if (parts.Length == 2 && parts[1] == "installations" && method == "POST")
		{
			Installation created = new Installation
			{
				installationGuid = Guid.NewGuid().ToString(),
				userGuid = Guid.NewGuid().ToString(),
				applicationGuid = Guid.NewGuid().ToString(),
				deviceToken = request.QueryString["deviceToken"] ?? Guid.NewGuid().ToString("N")
			};
			Installations[created.installationGuid] = created;
			response.AddHeader("Location", request.Url.GetLeftPart(UriPartial.Authority) + path + "/" + created.installationGuid);
			return 201;
		}
		if (parts.Length == 3 && parts[1] == "installations" && Installations.TryGetValue(parts[2], out Installation found))
		{
			if (method == "GET")
			{
				answer = JsonSerializer.Serialize(new { data = new { found.userGuid, found.deviceToken, found.installationGuid, found.applicationGuid } });
				return 200;
			}
			if (method == "PUT")
			{
				found.deviceToken = request.QueryString["deviceToken"] ?? found.deviceToken;
				return 200;
			}
		}
		if (parts.Length == 3 && parts[1] == "users" && method == "GET")
		{
			Installation owner = Installations.Values.FirstOrDefault(i => i.userGuid == parts[2]);
			if (owner == null) return 404;
			answer = JsonSerializer.Serialize(new { data = new { owner.userGuid, owner.deviceToken } });
			return 200;
		}
		if (path == "/v3/events/batch" && method == "POST")
		{
			Events.AddRange(JsonDocument.Parse(body).RootElement.EnumerateArray().Select(e => e.Clone()));
			return 200;
		}
		return 404;
	}

	/// <summary>
	/// Recomputes the request's signature from its verb, path, query, body and timestamp with the
	/// client's secret, as the client signs it.
	/// </summary>
	bool SignatureValid(HttpListenerRequest request, string body)
	{
		Dictionary<string, string> auth = Regex.Matches(request.Headers["Authorization"] ?? "", "(\\w+)=\"([^\"]*)\"").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
		if (!auth.TryGetValue("clientId", out string id) || id != clientId || !auth.TryGetValue("timestamp", out string timestamp) || !auth.TryGetValue("signature", out string signature))
		{
			return false;
		}
		string verb = request.HttpMethod;
		string signing = "clientId=" + clientId + ";HTTPVerb=" + verb + ";path=" + request.Url.AbsolutePath + ";query=" + Md5(request.Url.Query.TrimStart('?')) + ";body=" + Md5(body) + ";timestamp=" + timestamp + ";";
		string key = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(timestamp), Encoding.UTF8.GetBytes(verb + clientSecret)));
		return signature == Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(signing)));
	}

	static string Md5(string s) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();

	int Leaderboard(string action, System.Collections.Specialized.NameValueCollection query, out string answer)
	{
		List<Row> ranked = Rows.Values.OrderByDescending(r => r.score).ToList();
		object Item(Row r) => new { id = r.id.ToString(), r.name, score = r.score.ToString() };
		answer = "";
		switch (action)
		{
			case "rank":
				answer = Rows.TryGetValue(long.Parse(query["id"]), out Row row)
					? JsonSerializer.Serialize(new { rank = (1 + ranked.Count(r => r.score > row.score)).ToString(), score = row.score.ToString() })
					: "{}";
				return 200;
			case "add":
				long id = long.Parse(query["id"]);
				Rows[id] = new Row { id = id, name = query["name"], score = int.Parse(query["score"]) };
				answer = "\"added\"";
				return 200;
			case "total":
				answer = JsonSerializer.Serialize(new[] { new { count = Rows.Count.ToString() } });
				return 200;
			case "maxmin":
				answer = JsonSerializer.Serialize(ranked.Take(3).Concat(ranked.Skip(3).TakeLast(1)).Select(Item));
				return 200;
			case "var":
				int pscore = int.Parse(query["pscore"]), kind = int.Parse(query["case"]);
				IEnumerable<Row> above = ranked.Where(r => r.score > pscore).Reverse().Take(nearCounts[kind, 0]);
				IEnumerable<Row> below = ranked.Where(r => r.score < pscore).Take(nearCounts[kind, 1]);
				answer = JsonSerializer.Serialize(above.Reverse().Concat(below).Select(Item));
				return 200;
		}
		return 404;
	}
}
