// Stand-in for the location interfaces of the VPN SDK (VpnSDK.Interfaces), outside code that
// can't be had here: only the members the client reads.
namespace VpnSDK.Interfaces;

public interface ILocation
{
	string Id { get; }
	string Country { get; }
	string CountryCode { get; }
	string City { get; }
	string SearchName { get; }
	int PingMs { get; }
}

public interface IRegion
{
	int Load { get; }
}
