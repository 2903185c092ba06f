/*
 * Tests CoreConfig on its own, with no network. Proxy must rebuild the trojan outbound from fixed
 * values plus the password, and refuse any other shape. Make must build the full configuration
 * from a policy.json and rule files in a temporary folder. It must also reject a policy whose
 * version, asset sizes, hashes, file names or rule paths fail its checks.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Gateway;
using Xunit;

namespace FastVPN.Tests;

public class CoreConfigTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each test, so each test gets its own folder, and Dispose
	/// deletes it.
	/// </summary>
	readonly string root = Directory.CreateTempSubdirectory("fastvpn-rules-").FullName;
	/// <summary>
	/// A valid outbound with a 16-character password. Tests change it in place before calling
	/// CoreConfig.
	/// </summary>
	readonly JsonObject outbound = GatewayHandler.Outbound("0123456789abcdef");

	public void Dispose() => Directory.Delete(root, true);

	// Writes the two rule files and a policy.json that lists them; edit changes the policy first.
	void WritePolicy(Action<JsonObject>? edit = null)
	{
		var assets = new JsonArray();
		foreach (var name in new[] { "geoip-cn.srs", "geosite-cn.srs" }) {
			var bytes = Encoding.UTF8.GetBytes("rules of " + name);
			File.WriteAllBytes(Path.Combine(root, name), bytes);
			// Each asset entry records the real byte count and the lower-case hex SHA-256 of its
			// file, so an unedited policy passes the integrity check.
			assets.Add(new JsonObject { ["name"] = name, ["bytes"] = bytes.Length, ["sha256"] = Convert.ToHexStringLower(SHA256.HashData(bytes)) });
		}
		var policy = new JsonObject {
			["version"] = 1, ["assets"] = assets,
			["dns"] = new JsonObject { ["servers"] = new JsonArray(new JsonObject { ["tag"] = "secure-dns", ["server"] = "9.9.9.9" }, new JsonObject { ["tag"] = "bootstrap", ["server"] = "local" }) },
			["route"] = new JsonObject { ["rule_set"] = new JsonArray(new JsonObject { ["tag"] = "geoip-cn", ["path"] = "geoip-cn.srs" }) }
		};
		// The edit runs after the hashes are computed, so it can spoil a policy that would
		// otherwise be valid.
		edit?.Invoke(policy);
		File.WriteAllText(Path.Combine(root, "policy.json"), policy.ToJsonString());
	}

	[Fact]
	public void ProxyRebuildsTheGatewayFromConstantsAndThePassword()
	{
		outbound["tag"] = "injected";
		// The tag and server_name set here do not come through: the result has tag "proxy" and
		// server_name gateway.example.
		outbound["tls"]!["server_name"] = "evil.example";
		var proxy = CoreConfig.Proxy(outbound);
		Assert.Equal("0123456789abcdef", proxy["password"]!.GetValue<string>());
		Assert.Equal("proxy", proxy["tag"]!.GetValue<string>());
		Assert.Equal("gateway.example", proxy["tls"]!["server_name"]!.GetValue<string>());
		// 512 characters is the longest password accepted, and 513 is refused.
		Assert.Equal(512, CoreConfig.Proxy(GatewayHandler.Outbound(new string('p', 512)))["password"]!.GetValue<string>().Length);
		Assert.Throws<InvalidDataException>(() => CoreConfig.Proxy(GatewayHandler.Outbound(new string('p', 513))));
	}

	[Theory]
	[InlineData("type", "\"vmess\"")]
	[InlineData("server", "\"other.example\"")]
	[InlineData("server_port", "8443")]
	[InlineData("tls", "{\"enabled\":false}")]
	[InlineData("tls", "{\"enabled\":true,\"insecure\":true}")]
	[InlineData("transport", "{\"type\":\"grpc\",\"path\":\"/vpn/ws\"}")]
	[InlineData("transport", "{\"type\":\"ws\",\"path\":\"/other\"}")]
	[InlineData("password", "\"0123456789abcde\"")]
	[InlineData("password", null)]
	public void ProxyRefusesAnyOtherShape(string field, string? json)
	{
		// Each row moves one field away from the expected shape. A 15-character password is one
		// short of the 16 accepted in the other tests, and null removes the password entirely.
		outbound[field] = json is null ? null : JsonNode.Parse(json);
		Assert.Throws<InvalidDataException>(() => CoreConfig.Proxy(outbound));
	}

	[Theory]
	[InlineData(true, "8.8.8.8", "dns.google")]
	[InlineData(false, "1.1.1.1", "cloudflare-dns.com")]
	public void MakeBuildsTheTunnelConfiguration(bool google, string server, string name)
	{
		WritePolicy();
		var config = CoreConfig.Make(outbound, root, 9090, "secret", google);
		var servers = config["dns"]!["servers"]!.AsArray();
		Assert.Equal((server, name), (servers[0]!["server"]!.GetValue<string>(), servers[0]!["tls"]!["server_name"]!.GetValue<string>()));
		Assert.Equal("local", servers[1]!["server"]!.GetValue<string>());
		Assert.Null(servers[1]!["tls"]);
		Assert.Equal(Path.Combine(root, "geoip-cn.srs"), config["route"]!["rule_set"]![0]!["path"]!.GetValue<string>());
		Assert.Equal("tun", config["inbounds"]![0]!["type"]!.GetValue<string>());
		Assert.Equal("127.0.0.1:9090", config["experimental"]!["clash_api"]!["external_controller"]!.GetValue<string>());
		Assert.Equal("proxy", config["outbounds"]![0]!["tag"]!.GetValue<string>());
	}

	[Fact]
	public void MakeWithoutTunLeavesInboundsEmpty()
	{
		WritePolicy();
		// With tun set to false there are no inbounds at all, where the default gives one of type
		// tun.
		Assert.Empty(CoreConfig.Make(outbound, root, 9090, "secret", true, tun: false)["inbounds"]!.AsArray());
	}

	/// <summary>
	/// Each entry pairs the expected error message with one edit. The edits cover a version other
	/// than 1, a byte count or hash that does not match the file, an asset name that leaves the
	/// folder, and an absolute rule path.
	/// </summary>
	public static TheoryData<string, Action<JsonObject>> BadPolicies => new() {
		{ "Unknown rule version", p => p["version"] = 2 },
		{ "Rule integrity mismatch", p => p["assets"]![0]!["bytes"] = 1 },
		{ "Rule integrity mismatch", p => p["assets"]![1]!["sha256"] = new string('0', 64) },
		{ "Unknown rule file", p => p["assets"]![0]!["name"] = "../policy.json" },
		{ "Unknown rule path", p => p["route"]!["rule_set"]![0]!["path"] = "/etc/passwd" },
	};

	[Theory]
	[MemberData(nameof(BadPolicies))]
	public void MakeRefusesAPolicyThatFailsItsChecks(string message, Action<JsonObject> edit)
	{
		WritePolicy(edit);
		Assert.Equal(message, Assert.Throws<InvalidDataException>(() => CoreConfig.Make(outbound, root, 9090, "secret", true)).Message);
	}
}
