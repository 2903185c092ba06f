// Stand-in for the VPN SDK (VpnSDK), outside code that can't be had here. It is a plain stand-in
// that lets the client run: it opens no tunnel and installs no driver. Its locations come from
// locations.json beside it, best available first, and it pings each one for real against the host
// that file names. Connecting and disconnecting move its status and raise StatusChanged; OpenVPN
// fails without a TAP adapter, which it looks for among the machine's network adapters.
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Text.Json;
using VpnSDK.Interfaces;

namespace VpnSDK;

public enum ConnectionStatus { Disconnected, Connecting, Connected, Error }

public sealed class Location : ILocation, IRegion
{
	public string Id { get; init; } = "";
	public string Country { get; init; } = "";
	public string CountryCode { get; init; } = "";
	public string City { get; init; } = "";
	public int Load { get; init; }
	public int PingMs { get; set; } = int.MaxValue;
	public string Title => Country;
	public string SearchName => (Country + " " + City).Trim();
}

public sealed class SdkManager
{
	sealed record LocationFile(string Host, List<Location> Locations);

	string host = "localhost";
	public ObservableCollection<ILocation> Locations { get; } = [];
	public ConnectionStatus Status { get; private set; }
	public bool IsConnecting => Status == ConnectionStatus.Connecting;
	public bool IsConnected => Status == ConnectionStatus.Connected;
	public bool AllowOnlyVPNConnectivity { get; set; }
	public string Protocol { get; set; } = "IKEv2";
	public string? OpenVpnType { get; set; }
	public bool Scramble { get; set; }
	public event EventHandler<ConnectionStatus>? StatusChanged;

	public async Task RefreshLocationsAsync()
	{
		var file = JsonSerializer.Deserialize<LocationFile>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "locations.json")), JsonSerializerOptions.Web)!;
		host = file.Host;
		await Task.WhenAll(file.Locations.Select(async l => l.PingMs = await PingAsync()));
		Locations.Clear();
		foreach (var location in file.Locations) Locations.Add(location);
	}

	public bool IsTapInstalled() =>
		NetworkInterface.GetAllNetworkInterfaces().Any(n => n.Description.Contains("TAP-Windows", StringComparison.OrdinalIgnoreCase));

	// Installs nothing: it reports whether a TAP adapter is present now.
	public bool InstallTapDriver() => IsTapInstalled();

	public async Task ConnectAsync(ILocation location)
	{
		SetStatus(ConnectionStatus.Connecting);
		// The host must answer before the location counts as connected.
		var reachable = await PingAsync() != int.MaxValue;
		if (!reachable || (Protocol == "OpenVPN" && !IsTapInstalled())) {
			SetStatus(ConnectionStatus.Error);
			return;
		}
		SetStatus(ConnectionStatus.Connected);
	}

	public async Task DisconnectAsync()
	{
		await Task.Yield();
		SetStatus(ConnectionStatus.Disconnected);
	}

	async Task<int> PingAsync()
	{
		try {
			using var ping = new Ping();
			var reply = await ping.SendPingAsync(host, 2000);
			return reply.Status == IPStatus.Success ? (int)reply.RoundtripTime : int.MaxValue;
		} catch (PingException) {
			return int.MaxValue;
		}
	}

	void SetStatus(ConnectionStatus status)
	{
		Status = status;
		StatusChanged?.Invoke(this, status);
	}
}
