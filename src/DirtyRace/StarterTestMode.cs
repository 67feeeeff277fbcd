/*
 * Game mode with no behavior beyond its base class.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class StarterTestMode : Game
	{
		public StarterTestMode()
		{

		}
	}
}
