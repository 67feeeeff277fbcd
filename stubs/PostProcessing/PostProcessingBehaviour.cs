// Stand-in for the post-processing stack v1 (UnityEngine.PostProcessing): the camera component that
// applies a profile. It holds the profile; it renders nothing.
namespace UnityEngine.PostProcessing
{
	public class PostProcessingBehaviour : MonoBehaviour
	{
		public PostProcessingProfile profile;
	}
}
