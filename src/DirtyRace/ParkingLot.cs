/*
 * Game mode over several Parking houses that forwards entering, exiting and car visibility to the
 * house whose id matches ParkingManager.activeParkingHouse. StartGame falls back to the first
 * house when no house is active, so the list must not be empty then.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
	public class ParkingLot : Game
	{
		[HideInInspector]
		[SerializeField]
		public	List<Parking> parkings = new List<Parking>();

		/// <summary>
		/// Setter only; does nothing while no house is active.
		/// </summary>
		public bool VisibleCars
		{
			set
			{
				if (string.IsNullOrEmpty(ParkingManager.Instance.activeParkingHouse))
				{
					return;
				}
				foreach (Parking parking in parkings)
				{
					if (parking.id == ParkingManager.Instance.activeParkingHouse)
					{
						parking.VisibleCars = value;
					}
				}
			}
		}

		public override void StartGame()
		{
			base.StartGame();

			if (string.IsNullOrEmpty(ParkingManager.Instance.activeParkingHouse))
			{
				ParkingManager.Instance.activeParkingHouse = parkings[0].id;
			}
			foreach (Parking parking in parkings)
			{
				if (parking.id == ParkingManager.Instance.activeParkingHouse)
				{
					parking.EnterParkingHouse(player, gameCtrl);
				}
			}
			ParkingManager.Instance.Dump();
		}

		public override void ExitGame()
		{
			base.ExitGame();
			foreach (Parking parking in parkings)
			{
				if (parking.id == ParkingManager.Instance.activeParkingHouse)
				{
					parking.ExitParkingHouse();
				}
			}

			ParkingManager.Instance.Dump();
		}

		/// <summary>
		/// Returns null when no house matches the active id.
		/// </summary>
		public Transform driveExitPosition 
		{
			get
			{
				foreach (Parking parking in parkings)
				{
					if (parking.id == ParkingManager.Instance.activeParkingHouse)
					{
						return parking.driveExitPosition;
					}
				}
				return null;
			}
		}
	}
}
