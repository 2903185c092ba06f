/*
 * Lets only one copy run per session by creating a named local mutex; a later copy shows a message
 * and exits. The owning copy prepares the secure store, deletes leftover session-*.json files and
 * opens the main window.
 */
using System.IO;
using System.Windows;

namespace FastVPN;

public partial class App : Application
{
	System.Threading.Mutex? instance;
	bool ownsInstance;
	protected override void OnStartup(StartupEventArgs e)
	{
		base.OnStartup(e);
		instance = new System.Threading.Mutex(true, @"Local\Zentevik.FastVPN.Desktop", out var createdNew);
		if (!createdNew) {
			MessageBox.Show("闪电VPN 已在运行，请返回原窗口。", "闪电VPN");
			Shutdown();
			return;
		}
		ownsInstance = true;
		try {
			SecureStore.Prepare();
			foreach (var stale in Directory.GetFiles(SecureStore.Root, "session-*.json")) File.Delete(stale);
			var window = new MainWindow();
			MainWindow = window;
			window.Show();
		} catch {
			MessageBox.Show("启动失败。请重新安装官方完整安装包，账号数据将保留。", "闪电VPN");
			Shutdown(1);
		}
	}
	protected override void OnExit(ExitEventArgs e)
	{
		// Only the copy that created the mutex may release it, because ReleaseMutex throws when
		// the calling thread does not own it.
		if (ownsInstance) instance?.ReleaseMutex();
		instance?.Dispose();
		base.OnExit(e);
	}
}
