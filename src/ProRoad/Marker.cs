/*
 * Holds a marker's height, tilt, mode and elevation resolution as serialized component fields. The
 * start and end setters keep the two flags mutually exclusive, and straight reports whether either
 * is set.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace JALVIVIK.ProRoad
{
	public class Marker : MonoBehaviour
	{
		public enum Mode
		{
			Relative,
			Absolute
		}

		/// <summary>
		/// FormerlySerializedAs lets data saved under _start or _end load into these fields.
		/// </summary>
		[FormerlySerializedAs("_start")]
		public bool m_start;
		[FormerlySerializedAs("_end")]
		public bool m_end;
		
		public Mode mode;
		public float heightOffset;
		public float height;
		public int elevationResolution;
		
		public float leftTilt;
		public float rightTilt;
		
		public bool straight
		{
			get { return m_start || m_end; }
		}

		public bool start
		{
			get { return m_start; }
			// Any assignment clears m_end, so start = false leaves both flags off.
			set
			{
				m_start = value;
				m_end = false;
			}
		}

		public bool end
		{
			get { return m_end; }
			set
			{
				m_end = value;
				m_start = false;
			}
		}
	}
}
