/*
 * Tests Utils through its static members only, checking each outcome by reading back the stored
 * settings. The favorites test shows that a repeated id is removed. The protocol test shows a null
 * entry keeping the old value. The notifications tests use a short-lived local HTTP server.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using RalraNex;
using Xunit;

namespace FastVPN.Tests;

// The settings are one file for the whole test host, so every test that touches them is here.
public class UtilsTests
{
	[Fact]
	public void SaveFavoritesAddsAnIdAndRemovesItAgain()
	{
		// Favorites are stored joined by semicolons. An id not yet present is appended, and one
		// already present is removed.
		Utils.AppSettingsHelper.SetValue("favorites", "us-nyc");
		Utils.SaveFavorites("de-fra");
		Assert.Equal("us-nyc;de-fra", Utils.AppSettingsHelper.GetValue("favorites"));
		Utils.SaveFavorites("us-nyc");
		Assert.Equal("de-fra", Utils.AppSettingsHelper.GetValue("favorites"));
	}

	[Fact]
	public void SaveProtocolKeepsWhatANullEntryLeaves()
	{
		Utils.Api.SaveProtocol(["OpenVPN", "TCP", "1"]);
		// The null third entry keeps scramble at "1", while the empty second entry overwrites TCP
		// with "".
		Utils.Api.SaveProtocol(["IKEv2", "", null!]);
		Assert.Equal(("IKEv2", "", "1"), (Utils.AppSettingsHelper.GetValue("protocol"), Utils.AppSettingsHelper.GetValue("protocolType"), Utils.AppSettingsHelper.GetValue("scramble")));
	}

	[Fact]
	public async Task GetNotificationsCountsOnlyThoseNewerThanTheLastSeen()
	{
		// Binding to port 0 lets the OS pick a free port. The listener is stopped so HttpListener
		// can take that port.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		using var server = new HttpListener();
		server.Prefixes.Add($"http://localhost:{port}/");
		server.Start();
		// Serves exactly two requests, one for each of the next two GetNotifications calls.
		var answer = Task.Run(async () => {
			for (var i = 0; i < 2; i++) {
				var context = await server.GetContextAsync();
				var body = Encoding.UTF8.GetBytes("[{\"id\":4,\"title\":\"a\"},{\"id\":7,\"title\":\"b\"},{\"id\":9,\"title\":\"c\"}]");
				context.Response.ContentType = "application/json";
				await context.Response.OutputStream.WriteAsync(body);
				context.Response.Close();
			}
		});
		Utils.AppSettingsHelper.SetValue("NotificationsUrl", $"http://localhost:{port}/notifications");
		Utils.AppSettingsHelper.SetValue("LastNotificationId", "5");
		// With 5 last seen, ids 7 and 9 are newer, so the count is 2 and the last seen id becomes
		// 9. The call itself still returns all three notifications.
		Assert.Equal(3, Utils.Api.GetNotifications().Count);
		Assert.Equal(("2 New notifications", "9"), (Utils.AppSettingsHelper.GetValue("NewNotificationsCount"), Utils.AppSettingsHelper.GetValue("LastNotificationId")));
		Utils.Api.GetNotifications();
		Assert.Equal("0 New notifications", Utils.AppSettingsHelper.GetValue("NewNotificationsCount"));
		await answer;
		server.Stop();
		// Nothing serves this address, so the request is expected to fail. The call then returns
		// an empty list and resets the count to 0.
		Utils.AppSettingsHelper.SetValue("NotificationsUrl", "http://localhost:1/notifications");
		Assert.Empty(Utils.Api.GetNotifications());
		Assert.Equal("0 New notifications", Utils.AppSettingsHelper.GetValue("NewNotificationsCount"));
	}
}
