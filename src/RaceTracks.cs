using System;
using UnityEngine;

namespace JALVIVIK
{
	namespace DirtyRace
	{
		/// <summary>
		///  Pist bilgilerini tutan sınıftır.
		///  ### Pist Hakkındaki Bilgileri Tutan Değişkenler ###
		///  	 ID değişkeni 
		/// 	 adından da anlaşılacağı gibi pistin ismini belirttiğimiz parametredir.
		/// 	 Örnek: BoodjaLake, Redland...
		/// 	 carPosition
		/// 	 Pistteki araç konumunu tutar.
		/// 	 lobbyCamera
		/// 	 Kameranın isminin tutulduğu değişken.
		/// </summary>
		[Serializable]
		public class RaceTracks {
			/// <summary>
			/// Track name such as BoodjaLake or Redland.
			/// </summary>
			public String ID;
			public GameObject pitstopEntry;
			public Transform carPosition;
			/// <summary>
			/// Name of the camera used in the lobby for this track.
			/// </summary>
			public String lobbyCamera;
		}
	}
}
