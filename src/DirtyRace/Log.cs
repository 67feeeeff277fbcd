using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	/// <summary>
	/// Game log: errors and warnings go to the engine's console.
	/// </summary>
	public sealed class Log
	{
		static readonly Log instance = new Log();

		private Log()
		{
		}

		public static Log Instance
		{
			get { return instance; }
		}

		public void Error(string message)
		{
			Debug.LogError(message);
		}

		public void Warn(string message)
		{
			Debug.LogWarning(message);
		}
	}
}
