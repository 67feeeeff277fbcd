// Stand-in for Steamworks.NET's SteamManager: no Steam client runs here, so the Steam API is never
// initialized.
public static class SteamManager
{
	public static bool Initialized
	{
		get { return false; }
	}
}
