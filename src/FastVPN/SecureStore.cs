using System.IO;

namespace FastVPN;

/// <summary>
/// The per-user data folder, %LOCALAPPDATA%\FastVPN.
/// </summary>
public static class SecureStore
{
	public static string Root { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FastVPN");

	public static void Prepare() => Directory.CreateDirectory(Root);
}
