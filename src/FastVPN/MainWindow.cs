using System.Windows;
using RalraNex;

namespace FastVPN;

/// <summary>
/// The start: it creates the connection monitor, the expanded window and the compact panel, hands
/// each the others, shows the compact panel, loads the locations and connects at once where the
/// setting AutoConnect is 1. It shows no UI of its own.
/// </summary>
public class MainWindow : Window
{
	public MainWindow()
	{
		WindowStyle = WindowStyle.None;
		AllowsTransparency = true;
		ShowInTaskbar = false;
		Width = Height = 0;
		var sdk = new SDKMonitor();
		var expanded = new VPNWindowExpanded(sdk);
		var panel = new VPNWindow { MainWindow = this, SdkObject = sdk, VpnExpandedWindow = expanded };
		sdk.VpnWindow = panel;
		sdk.VpnExpandedWindow = expanded;
		expanded.VpnWindow = panel;
		panel.Initialize();
		panel.SetProtocolView();
		panel.ActivateRadioButtons();
		panel.FeedbackCheck();
		panel.Show();
		Loaded += async (_, _) => {
			await sdk.LoadLocations();
			if (Utils.AppSettingsHelper.GetValue("AutoConnect") == "1") sdk.ConnectToVPN(sdk.WlvpnLocation);
		};
	}
}
