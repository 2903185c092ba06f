// Stand-in for the gateway behind ClientApi (https://gateway.example), which can't be had here.
// It is an in-process HttpMessageHandler handed to new ClientApi(handler) and keeps real state:
// the devices it registered, the nodes it leased per region and the leases it freed on delete.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Gateway;

public sealed record Node(string Id, string Region, JsonObject Outbound);

public sealed class GatewayHandler : HttpMessageHandler
{
	readonly Dictionary<string, string> devices = [];
	readonly Dictionary<string, Node> leases = [];
	readonly List<Node> nodes;
	public List<(HttpMethod Method, string Path, string? Bearer)> Requests { get; } = [];
	public IReadOnlyDictionary<string, Node> Leases => leases;

	public GatewayHandler(IEnumerable<Node>? nodes = null)
	{
		this.nodes = [.. nodes ?? [new("us-east-1", "US", Outbound(Random(16))), new("us-west-1", "US", Outbound(Random(16))), new("de-fra-1", "DE", Outbound(Random(16))), new("jp-tok-1", "JP", Outbound(Random(16)))]];
	}

	// The one outbound shape the gateway hands out: trojan to gateway.example:443 over TLS and a
	// websocket at /vpn/ws.
	public static JsonObject Outbound(string password) => new() {
		["type"] = "trojan", ["server"] = "gateway.example", ["server_port"] = 443, ["password"] = password,
		["tls"] = new JsonObject { ["enabled"] = true }, ["transport"] = new JsonObject { ["type"] = "ws", ["path"] = "/vpn/ws" }
	};

	protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
	{
		var path = request.RequestUri!.AbsolutePath.TrimStart('/');
		var bearer = request.Headers.Authorization?.Parameter;
		var body = request.Content is null ? null : JsonNode.Parse(await request.Content.ReadAsStringAsync(cancellationToken))?.AsObject();
		Requests.Add((request.Method, path, bearer));
		if (request.Method == HttpMethod.Post && path == "billing/devices") {
			var token = Random(24);
			var device = "dev_" + Random(8);
			devices[token] = device;
			return Reply(HttpStatusCode.Created, new JsonObject { ["device_token"] = token, ["device_id"] = device });
		}
		if (bearer is null || !devices.TryGetValue(bearer, out var owner)) return Reply(HttpStatusCode.Unauthorized, new JsonObject { ["error"] = "UNAUTHORIZED" });
		if (request.Method == HttpMethod.Post && path == "v1/connections") {
			if (body?["device_id"]?.GetValue<string>() != owner) return Reply(HttpStatusCode.Forbidden, new JsonObject { ["error"] = "DEVICE_MISMATCH" });
			var region = body["region_code"]!.GetValue<string>();
			var excluded = body["exclude_node_ids"]!.AsArray().Select(x => x!.GetValue<string>()).ToHashSet();
			var node = nodes.FirstOrDefault(n => (region == "auto" || n.Region == region) && !excluded.Contains(n.Id) && !leases.ContainsValue(n));
			if (node is null) return Reply(HttpStatusCode.ServiceUnavailable, new JsonObject { ["error"] = "NO_NODE_AVAILABLE" });
			var id = "conn_" + Random(8);
			leases[id] = node;
			return Reply(HttpStatusCode.Created, new JsonObject {
				["connection_id"] = id, ["node_id"] = node.Id, ["region"] = new JsonObject { ["code"] = node.Region }, ["outbound"] = node.Outbound.DeepClone()
			});
		}
		if (request.Method == HttpMethod.Delete && path.StartsWith("v1/connections/"))
			return leases.Remove(path["v1/connections/".Length..]) ? Reply(HttpStatusCode.OK, []) : Reply(HttpStatusCode.NotFound, new JsonObject { ["error"] = "NOT_FOUND" });
		return Reply(HttpStatusCode.NotFound, new JsonObject { ["error"] = "NOT_FOUND" });
	}

	static string Random(int bytes) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(bytes));

	static HttpResponseMessage Reply(HttpStatusCode status, JsonObject body) =>
		new(status) { Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json") };
}
