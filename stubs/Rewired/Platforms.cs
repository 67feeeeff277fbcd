// Stand-in for Rewired.Platforms.Platform: the platform the input manager reports.
namespace Rewired.Platforms
{
	public enum Platform
	{
		Unknown,
		Windows
	}
}
