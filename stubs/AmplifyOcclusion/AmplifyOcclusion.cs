// Stand-in for the Amplify Occlusion asset: the ambient occlusion camera effect, switched by
// Behaviour.enabled, with its sample count. It holds the setting; it renders nothing.
using UnityEngine;

public class AmplifyOcclusionBase : MonoBehaviour
{
	public enum SampleCountLevel
	{
		Low,
		Medium,
		High
	}

	public SampleCountLevel SampleCount;
}

public class AmplifyOcclusionEffect : AmplifyOcclusionBase
{
}
