/*
 * Holds one game event (type, name, data, time); Send forwards only type, name and data to GM, so
 * time appears only here and in ToString.
 */
using UnityEngine;

namespace JALVIVIK.DirtyRace {
	public class GMEvent 
	{
		public GameEventType type;
		public string name;
		public string data;
		public float time;

		public GMEvent (GameEventType type, string name, string data="", float time=0) 
		{
			this.type = type;
			this.name = name;
			this.data = data;
			this.time = time;
		}

		public void Send () 
		{
			GM.Instance.Event (type, name, data);
		}

		public override string ToString () 
		{
			return string.Format ("{0}:{1}:{2}:{3}", type.ToString (), name, data, time);
		}
	}
}
