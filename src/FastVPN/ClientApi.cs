/*
 * Sends JSON requests to the fixed gateway origin and returns each reply as a JsonObject. Call
 * caps the body at 512 KiB and turns non-success statuses into ApiFailure. Register fetches an
 * anonymous device token and id, which later calls send as the bearer token and device_id.
 * Allocate requests a connection lease and checks it with ValidateLease, which relies on
 * CoreConfig.Proxy. If those checks fail, Allocate hands the lease back through Release before
 * rethrowing.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace FastVPN;

/// <summary>
/// Carries the HTTP status and the error code, which Call has already narrowed to upper-case
/// letters, digits and underscores.
/// </summary>
public sealed class ApiFailure(int status, string code) : Exception(code)
{
	public int Status { get; } = status;
	public string Code { get; } = code;
}

public sealed class ClientApi : IDisposable
{
	public const string Origin = "https://gateway.example";
	public const string Version = "0.3.22";
	readonly HttpClient http;
	readonly TimeSpan requestTimeout;
	public string Token { get; set; } = "";
	public string DeviceId { get; set; } = "";

	public ClientApi(HttpMessageHandler? handler = null, TimeSpan? timeout = null)
	{
		requestTimeout = timeout ?? TimeSpan.FromSeconds(18);
		handler ??= new HttpClientHandler { AllowAutoRedirect = false, UseProxy = false, UseCookies = false };
		// The client-wide timeout is disabled because Call links its own deadline to the caller's
		// token, so whichever comes first cancels the request.
		http = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
		http.DefaultRequestHeaders.UserAgent.ParseAdd("fastVPN/" + Version + " (Windows)");
	}

	public async Task<JsonObject> Call(string path, HttpMethod? method = null, JsonObject? data = null, CancellationToken cancel = default, string? bearer = null, bool anonymous = false)
	{
		// Rejecting "..", colons and a leading slash keeps every request URL beneath Origin + "/".
		if (path.Contains("..") || path.Contains(':') || path.StartsWith('/')) throw new InvalidDataException("Invalid API path");
		using var deadline = CancellationTokenSource.CreateLinkedTokenSource(cancel);
		deadline.CancelAfter(requestTimeout);
		var ct = deadline.Token;
		using var req = new HttpRequestMessage(method ?? HttpMethod.Get, Origin + "/" + path);
		// An explicit bearer overrides Token. With anonymous set, or when both are empty, no
		// Authorization header is sent.
		if (!anonymous && !string.IsNullOrEmpty(bearer ?? Token)) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer ?? Token);
		if (data is not null) req.Content = new StringContent(data.ToJsonString(), Encoding.UTF8, "application/json");
		using var response = await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);
		// Checks the declared length up front; the loop below still enforces 524288 bytes (512
		// KiB) when the length is absent or understated.
		if (response.Content.Headers.ContentLength > 524288) throw new InvalidDataException("API response too large");
		using var stream = await response.Content.ReadAsStreamAsync(ct);
		using var buffer = new MemoryStream();
		var part = new byte[8192];
		int n;
		while ((n = await stream.ReadAsync(part, ct)) > 0) {
			if (buffer.Length + n > 524288) throw new InvalidDataException("API response too large");
			buffer.Write(part, 0, n);
		}
		JsonObject? json = null;
		// Parse failures, including a body that is not a JSON object, are ignored here so an error
		// status can still become an ApiFailure.
		try { json = JsonNode.Parse(buffer.ToArray())?.AsObject(); } catch { }
		if (!response.IsSuccessStatusCode) {
			var code = json?["error"]?.GetValue<string>() ?? "SERVICE_UNAVAILABLE";
			// A code such as "RATE_LIMITED" passes through, while a lower-case code or one longer
			// than 80 characters becomes "SERVICE_UNAVAILABLE".
			throw new ApiFailure((int)response.StatusCode, Regex.IsMatch(code, "^[A-Z0-9_]{1,80}$") ? code : "SERVICE_UNAVAILABLE");
		}
		// A success status with no parsable object is treated as invalid data, not as an empty
		// result.
		return json ?? throw new InvalidDataException("Invalid API response");
	}

	public async Task Register(CancellationToken ct)
	{
		var result = await Call("billing/devices", HttpMethod.Post, new JsonObject(), ct, anonymous: true);
		var token = result["device_token"]?.GetValue<string>() ?? "";
		var device = result["device_id"]?.GetValue<string>() ?? "";
		// The token must be 24–512 characters with no whitespace, and the device id 8–128 of
		// letters, digits, '_' or '-'. Both are assigned only after these checks pass, so a
		// rejected reply leaves the earlier credentials unchanged.
		if (token.Length is < 24 or > 512 || token.Any(char.IsWhiteSpace) || !Regex.IsMatch(device, "^[a-zA-Z0-9_-]{8,128}$")) throw new InvalidDataException("Invalid registration");
		Token = token; DeviceId = device;
	}

	public async Task<JsonObject> Allocate(string region, IEnumerable<string> excluded, CancellationToken ct)
	{
		if (!Regex.IsMatch(region, "^(auto|[A-Z0-9-]{2,16})$")) throw new InvalidDataException("Invalid region");
		var result = await Call("v1/connections", HttpMethod.Post, new JsonObject { ["region_code"] = region, ["device_id"] = DeviceId, ["force_reselect"] = true, ["exclude_node_ids"] = new JsonArray([.. excluded.Select(x => JsonValue.Create(x)!)]) }, ct);
		// A lease that fails validation is released on the server before the error propagates.
		try { ValidateLease(result, region); return result; }
		catch { await Release(result); throw; }
	}

	public static void ValidateLease(JsonObject lease, string selected)
	{
		var id = lease["connection_id"]?.GetValue<string>() ?? "";
		var node = lease["node_id"]?.GetValue<string>() ?? "";
		if (!Regex.IsMatch(id, "^[a-zA-Z0-9_-]{8,128}$") || !Regex.IsMatch(node, "^[a-zA-Z0-9_-]{1,128}$")) throw new InvalidDataException("Invalid lease identity");
		// "auto" accepts any region; otherwise the lease's region.code must equal the requested
		// code exactly.
		if (selected != "auto" && lease["region"]?["code"]?.GetValue<string>() != selected) throw new InvalidDataException("Invalid region");
		var proxy = lease["outbound"]?.AsObject() ?? throw new InvalidDataException("Missing outbound");
		// Proxy is called only for its checks, and the rebuilt outbound is discarded.
		CoreConfig.Proxy(proxy);
	}

	public async Task Release(JsonObject lease)
	{
		var id = lease?["connection_id"]?.GetValue<string>();
		// Without a well-formed connection_id there is nothing to release, so it returns quietly.
		if (id is null || !Regex.IsMatch(id, "^[a-zA-Z0-9_-]{8,128}$")) return;
		// Uses its own 6-second limit, independent of any caller token; Call's requestTimeout
		// still applies, and failures are swallowed.
		using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(6));
		try { await Call("v1/connections/" + id, HttpMethod.Delete, null, timeout.Token); } catch { }
	}

	public void Dispose() => http.Dispose();
}
