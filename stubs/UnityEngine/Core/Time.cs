// Stand-in for the Unity engine's Time, coroutine and yield types. EngineLoop moves the clock; inside
// FixedUpdate, time and deltaTime read the fixed step, as in the engine.
using System.Collections;

namespace UnityEngine
{
	public static class Time
	{
		internal static bool inFixedStep;
		static float timeValue, deltaTimeValue;

		public static float fixedDeltaTime = 0.02f;
		public static float maximumDeltaTime = 0.3333333f;
		public static float maximumParticleDeltaTime = 0.03f;
		public static float timeScale = 1f;
		public static int frameCount;
		public static float fixedTime;
		public static float unscaledTime;
		public static float realtimeSinceStartup;

		public static float time
		{
			get { return inFixedStep ? fixedTime : timeValue; }
			internal set { timeValue = value; }
		}

		public static float deltaTime
		{
			get { return inFixedStep ? fixedDeltaTime : deltaTimeValue; }
			internal set { deltaTimeValue = value; }
		}

		internal static void ResetClock()
		{
			timeValue = deltaTimeValue = fixedTime = unscaledTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			maximumDeltaTime = 0.3333333f;
			maximumParticleDeltaTime = 0.03f;
			inFixedStep = false;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object waitingFor;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		internal float until;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public void Reset()
		{
		}
	}

	/// <summary>A scene load in progress; done at the end of the frame that loads the scene.</summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}
}
