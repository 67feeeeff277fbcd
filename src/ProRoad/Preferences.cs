/*
 * Declares an empty sealed Preferences class, which cannot be subclassed.
 */
using UnityEngine;
namespace JALVIVIK.ProRoad
{
	public sealed class Preferences
	{
	}
}
