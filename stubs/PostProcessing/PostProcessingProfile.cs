// Stand-in for the post-processing stack v1 (UnityEngine.PostProcessing): the profile asset and the
// effect models the game switches on and off. Only the switches are held.
namespace UnityEngine.PostProcessing
{
	public class PostProcessingModel
	{
		public bool enabled;
	}

	public class AntialiasingModel : PostProcessingModel
	{
	}

	public class MotionBlurModel : PostProcessingModel
	{
	}

	public class PostProcessingProfile : ScriptableObject
	{
		public AntialiasingModel antialiasing = new AntialiasingModel();
		public MotionBlurModel motionBlur = new MotionBlurModel();
	}
}
