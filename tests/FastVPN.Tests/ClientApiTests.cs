using System.IO;
using System.Net;
using System.Text.Json.Nodes;
using Gateway;
using Xunit;

namespace FastVPN.Tests;

public class ClientApiTests
{
	/// <summary>
	/// Registers once before returning, so gateway.Requests already holds that one registration
	/// request. Other tests count from that starting point.
	/// </summary>
	static async Task<(GatewayHandler gateway, ClientApi api)> Registered(IEnumerable<Node>? nodes = null)
	{
		var gateway = new GatewayHandler(nodes);
		var api = new ClientApi(gateway);
		await api.Register(default);
		return (gateway, api);
	}

	[Fact]
	public async Task RegisterSendsNoBearerAndKeepsTheDevice()
	{
		var gateway = new GatewayHandler();
		// A token is set first so the test can show that Register sends no bearer at all. After
		// registering, the stored token is replaced by the one the gateway issued.
		using var api = new ClientApi(gateway) { Token = "stored-token-that-must-not-be-sent" };
		await api.Register(default);
		Assert.Null(gateway.Requests.Single().Bearer);
		Assert.NotEqual("stored-token-that-must-not-be-sent", api.Token);
		Assert.Matches("^dev_", api.DeviceId);
	}

	/// <summary>
	/// Each row breaks just one of the checks, either on the token or on the device id. The other
	/// value in the row is well formed.
	/// </summary>
	[Theory]
	[InlineData("short-token", "device-0001")]
	[InlineData("token with whitespace inside it", "device-0001")]
	[InlineData("abcdefghijklmnopqrstuvwxyz", "bad id!")]
	[InlineData("abcdefghijklmnopqrstuvwxyz", "short")]
	public async Task RegisterKeepsNothingUnlessBothPass(string token, string device)
	{
		var body = new JsonObject { ["device_token"] = token, ["device_id"] = device }.ToJsonString();
		using var api = new ClientApi(new ReplyHandler(HttpStatusCode.OK, body)) { Token = "old", DeviceId = "old" };
		await Assert.ThrowsAsync<InvalidDataException>(() => api.Register(default));
		// The preset values survive each failure, so a bad reply leaves both fields unchanged, not
		// just the one that failed.
		Assert.Equal(("old", "old"), (api.Token, api.DeviceId));
	}

	[Fact]
	public async Task AllocateLeasesANodeOfTheRegionNotExcluded()
	{
		var (gateway, api) = await Registered();
		// The default nodes include two in the US: us-east-1 and us-west-1. Excluding us-east-1
		// leaves us-west-1, and the gateway leases the first free node that matches.
		var lease = await api.Allocate("US", ["us-east-1"], default);
		Assert.Equal("us-west-1", lease["node_id"]!.GetValue<string>());
		Assert.Equal("us-west-1", gateway.Leases.Single().Value.Id);
		Assert.Equal(api.Token, gateway.Requests.Last().Bearer);
	}

	[Theory]
	[InlineData("us")]
	[InlineData("U")]
	[InlineData("US/../x")]
	[InlineData("REGION-CODE-TOO-LONG")]
	public async Task AllocateRefusesAMalformedRegionBeforeAnyRequest(string region)
	{
		var (gateway, api) = await Registered();
		await Assert.ThrowsAsync<InvalidDataException>(() => api.Allocate(region, [], default));
		// The registration is the only recorded request, so Allocate refused the region before
		// sending anything.
		Assert.Single(gateway.Requests);
	}

	[Fact]
	public void AnExplicitRegionMustMatchTheLease()
	{
		var lease = new JsonObject { ["connection_id"] = "conn_0001", ["node_id"] = "n1", ["region"] = new JsonObject { ["code"] = "DE" }, ["outbound"] = GatewayHandler.Outbound("0123456789abcdef") };
		// The lease is for DE, so asking for US throws. Asking for DE or auto passes.
		Assert.Throws<InvalidDataException>(() => ClientApi.ValidateLease(lease, "US"));
		ClientApi.ValidateLease(lease, "DE");
		ClientApi.ValidateLease(lease, "auto");
	}

	[Fact]
	public async Task ALeaseThatFailsValidationIsReleasedFirst()
	{
		// The only node's password is "too-short", which the gateway hands out as it is. Allocate
		// must throw, and its last request must be the DELETE that frees that lease.
		var (gateway, api) = await Registered([new Node("weak-1", "US", GatewayHandler.Outbound("too-short"))]);
		await Assert.ThrowsAsync<InvalidDataException>(() => api.Allocate("auto", [], default));
		Assert.Empty(gateway.Leases);
		Assert.Equal(HttpMethod.Delete, gateway.Requests.Last().Method);
	}

	[Fact]
	public async Task ReleaseFreesTheLeaseAndSwallowsGatewayErrors()
	{
		var (gateway, api) = await Registered();
		var lease = await api.Allocate("auto", [], default);
		await api.Release(lease);
		Assert.Empty(gateway.Leases);
		// The lease is already gone, so the gateway answers 404. The second Release still
		// completes without throwing.
		await api.Release(lease);
		Assert.Equal(HttpMethod.Delete, gateway.Requests.Last().Method);
	}

	[Theory]
	[InlineData("{}")]
	[InlineData("{\"connection_id\":\"short\"}")]
	[InlineData("{\"connection_id\":\"conn_0001/../x\"}")]
	public async Task ReleaseWithoutAValidIdSendsNothing(string lease)
	{
		var handler = new ReplyHandler(HttpStatusCode.OK, "{}");
		using var api = new ClientApi(handler);
		await api.Release(JsonNode.Parse(lease)!.AsObject());
		// Zero calls means each of these leases was rejected before any request was made.
		Assert.Equal(0, handler.Calls);
	}

	[Theory]
	[InlineData("v1/../billing")]
	[InlineData("https://elsewhere.example/x")]
	[InlineData("/v1/connections")]
	public async Task CallRefusesAPathLeavingTheApiRoot(string path)
	{
		var handler = new ReplyHandler(HttpStatusCode.OK, "{}");
		using var api = new ClientApi(handler);
		await Assert.ThrowsAsync<InvalidDataException>(() => api.Call(path));
		// Zero calls means the path was refused before any request went out.
		Assert.Equal(0, handler.Calls);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public async Task CallRefusesABodyOver512KiB(bool contentLength)
	{
		// The wrapper adds 8 characters to 524288 'a's, giving 524296 bytes. That is just over 512
		// KiB, which is 524288 bytes. With contentLength false there is no Content-Length header,
		// so the limit must also hold while the body is read.
		var body = "{\"x\":\"" + new string('a', 524288) + "\"}";
		using var api = new ClientApi(new ReplyHandler(HttpStatusCode.OK, body, contentLength));
		var error = await Assert.ThrowsAsync<InvalidDataException>(() => api.Call("v1/status"));
		Assert.Equal("API response too large", error.Message);
	}

	[Theory]
	[InlineData(HttpStatusCode.PaymentRequired, "{\"error\":\"PLAN_EXPIRED\"}", "PLAN_EXPIRED")]
	[InlineData(HttpStatusCode.BadRequest, "{\"error\":\"lower-case\"}", "SERVICE_UNAVAILABLE")]
	[InlineData(HttpStatusCode.BadGateway, "<html>down</html>", "SERVICE_UNAVAILABLE")]
	public async Task AFailingStatusGivesApiFailure(HttpStatusCode status, string body, string code)
	{
		// An upper-case error code in the body, such as PLAN_EXPIRED, comes back as Code. A
		// lower-case code or a non-JSON body gives SERVICE_UNAVAILABLE.
		using var api = new ClientApi(new ReplyHandler(status, body));
		var failure = await Assert.ThrowsAsync<ApiFailure>(() => api.Call("v1/status"));
		Assert.Equal(((int)status, code), (failure.Status, failure.Code));
	}
}
