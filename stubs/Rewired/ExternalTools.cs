// Stand-in for the Rewired input asset's platform tools: the input manager hands them out; nothing
// here asks them for anything.
namespace Rewired.Utils.Interfaces
{
	public interface IExternalTools
	{
	}
}

namespace Rewired.Utils
{
	public class ExternalTools : Rewired.Utils.Interfaces.IExternalTools
	{
	}
}
