/*
 * Game mode holding a camera rotator and a list of camera positions.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
	public class PhotoMode : Game
	{	
		public CameraRotate cameraRotate;
		public List<Transform> positions = new List<Transform>();
	}
}
