/*
 * Turns a server-supplied outbound and a bundled policy.json into a full JSON configuration for
 * the proxy core. Proxy accepts only a trojan outbound over TLS and websocket to the fixed gateway
 * on port 443. It rebuilds that outbound from constants plus the password. Make checks the bundled
 * rule files by size and SHA-256, fills in the secure DNS server, makes rule-set paths absolute,
 * and adds an optional TUN inbound and a loopback control API.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace FastVPN;

public static class CoreConfig
{
	public static JsonObject Proxy(JsonObject source)
	{
		// Any deviation is rejected, including a missing tls object or tls.insecure set to true.
		if (source["type"]?.GetValue<string>() != "trojan"
			|| source["server"]?.GetValue<string>() != "gateway.example"
			|| source["server_port"]?.GetValue<int>() != 443
			|| source["tls"] is not { } tls || tls["enabled"]?.GetValue<bool>() != true || tls["insecure"]?.GetValue<bool>() == true
			|| source["transport"]?["type"]?.GetValue<string>() != "ws" || source["transport"]?["path"]?.GetValue<string>() != "/vpn/ws")
			throw new InvalidDataException("Unsupported gateway");
		var password = source["password"]?.GetValue<string>() ?? "";
		if (password.Length is < 16 or > 512) throw new InvalidDataException("Invalid gateway credential");
		// The outbound is rebuilt from constants, so no other field from the server reaches the
		// configuration.
		return new JsonObject {
			["type"] = "trojan", ["tag"] = "proxy", ["server"] = "gateway.example", ["server_port"] = 443, ["password"] = password,
			["domain_resolver"] = "bootstrap",
			["tls"] = new JsonObject { ["enabled"] = true, ["server_name"] = "gateway.example" },
			["transport"] = new JsonObject { ["type"] = "ws", ["path"] = "/vpn/ws" }
		};
	}

	public static JsonObject Make(JsonObject outbound, string resourceRoot, int apiPort, string secret, bool google, bool tun = true)
	{
		var policy = JsonNode.Parse(File.ReadAllText(Path.Combine(resourceRoot, "policy.json")))!.AsObject();
		if (policy["version"]?.GetValue<int>() != 1) throw new InvalidDataException("Unknown rule version");
		foreach (var asset in policy["assets"]!.AsArray()) {
			var name = asset!["name"]!.GetValue<string>();
			// Asset names are limited to the two known files, so the policy cannot direct reads
			// elsewhere.
			if (name is not ("geoip-cn.srs" or "geosite-cn.srs")) throw new InvalidDataException("Unknown rule file");
			var bytes = File.ReadAllBytes(Path.Combine(resourceRoot, name));
			// Both the byte count and the lower-case hex SHA-256 digest must match the values
			// recorded in the policy.
			if (bytes.Length != asset["bytes"]!.GetValue<int>() || Convert.ToHexStringLower(SHA256.HashData(bytes)) != asset["sha256"]!.GetValue<string>())
				throw new InvalidDataException("Rule integrity mismatch");
		}
		// The clones are needed because these nodes already have a parent in policy and could not
		// be attached to the new configuration object.
		var dns = policy["dns"]!.DeepClone().AsObject();
		var route = policy["route"]!.DeepClone().AsObject();
		foreach (var server in dns["servers"]!.AsArray()) if (server!["tag"]!.GetValue<string>() == "secure-dns") {
			server["server"] = google ? "8.8.8.8" : "1.1.1.1";
			server["tls"] = new JsonObject { ["enabled"] = true, ["server_name"] = google ? "dns.google" : "cloudflare-dns.com" };
		}
		foreach (var set in route["rule_set"]!.AsArray()) {
			var file = set!["path"]!.GetValue<string>();
			if (file is not ("geoip-cn.srs" or "geosite-cn.srs")) throw new InvalidDataException("Unknown rule path");
			// Relative rule-set names become absolute paths under resourceRoot, again limited to
			// the two known files.
			set["path"] = Path.Combine(resourceRoot, file);
		}
		var inbounds = new JsonArray();
		// With tun false, inbounds stays empty and no virtual interface is created.
		if (tun) inbounds.Add(new JsonObject {
			["type"] = "tun", ["tag"] = "vpn-tun", ["interface_name"] = "FastVPN", ["address"] = new JsonArray("172.19.0.1/30", "fdfe:dcba:9876::1/126"),
			["mtu"] = 1400, ["auto_route"] = true, ["strict_route"] = true, ["stack"] = "mixed"
		});
		return new JsonObject {
			["log"] = new JsonObject { ["disabled"] = true },
			["experimental"] = new JsonObject { ["clash_api"] = new JsonObject { ["external_controller"] = "127.0.0.1:" + apiPort, ["secret"] = secret } },
			["dns"] = dns, ["route"] = route, ["inbounds"] = inbounds,
			["outbounds"] = new JsonArray { Proxy(outbound), new JsonObject { ["type"] = "direct", ["tag"] = "direct" } }
		};
	}
}
