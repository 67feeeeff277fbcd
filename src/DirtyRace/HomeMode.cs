/*
 * Runs the game mode for being at home, entering the Home whose id matches homeID on start and
 * exiting it on exit; if several homes share that id, each one gets both calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
	public class HomeMode : Game
	{
		public string homeID;

		[HideInInspector,SerializeField]
		public List<Home> homes = new List<Home>();

		public override void StartGame()
		{
			base.StartGame();
			GM.Instance.DialogClear( 0 );
				
			foreach( var home in homes )
				if( home.id == homeID )
					home.Enter( player, gameCtrl );
		}
		
		public override void ExitGame()
		{
			base.ExitGame();

			foreach( var home in homes )
				if( home.id == homeID )
					home.Exit();
		}
	}
}
