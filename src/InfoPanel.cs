/*
 * Draws an immediate-mode GUI panel with the player car's speed, rpm and gear, plus a fixed list
 * of control keys. OnGUI finds the car through the game manager singleton the first time one is
 * available. After that, Update turns the car's values into strings every frame. Until a car is
 * found, Update does nothing and all three readouts stay "N/A".
 */
using UnityEngine;

public class InfoPanel : MonoBehaviour
{
	public static string version = "0.19";

	public JALVIVIK.Vehicle.CarLogic car = null;

	public string rpm = "N/A";

	public string speed = "N/A";

	public string gear = "N/A";

	void OnEnable()
	{

	}

	void OnGUI()
	{	if(car == null)
		{
			// Only this lookup sets car, so Update stays idle until OnGUI has run once with a
			// player car present.
			car = JALVIVIK.DirtyRace.GM.Instance.Player.car;
			if(car == null)
				return;
		}

		GUIStyle guiStyle = new GUIStyle();
		guiStyle.fontSize = 10;
		guiStyle.font = GUI.skin.font;
		GUI.Box (new Rect (8, 8, 150, 250), "Info Panel");
		GUI.Label (new Rect (130, 20, 20, 10), version, guiStyle);
		GUI.Label (new Rect (10, 25, 100, 20), "Speed: ", guiStyle);
		GUI.Label (new Rect (50, 25, 100, 20), speed);
		GUI.Label (new Rect (10, 45, 100, 20), "rpm:   ", guiStyle);
		GUI.Label (new Rect (50, 45, 100, 20), rpm);
		GUI.Label (new Rect (10, 65, 100, 20), "gear:  ", guiStyle);
		GUI.Label (new Rect (50, 65, 100, 20), gear);
		GUI.Label (new Rect (10, 100, 100, 60), "CONTROLS");
		GUI.Label (new Rect (10, 120, 100, 60), "Accel: Up", guiStyle);
		GUI.Label (new Rect (10, 140, 100, 60), "Brake: Down", guiStyle);
		GUI.Label (new Rect (10, 160, 100, 60), "Shift UP:  R Shift", guiStyle);
		GUI.Label (new Rect (10, 180, 100, 60), "Shift Down: R Ctrl", guiStyle);
		GUI.Label (new Rect (10, 200, 100, 60), "Reset: R");
		GUI.Label (new Rect (10, 220, 100, 60), "Clutch: Space");
		GUI.Label (new Rect (10, 240, 100, 60), "Camera: C");
		
		GUI.Label (new Rect (10, 25, 100, 20), "Speed: ", guiStyle);
	}

	void Update()
	{
		if(car == null)
			return;

		// The int casts truncate, so an rpm of 2999.7 shows as "2999".
		rpm = ((int)car.RPM).ToString();
		speed = ((int)car.speed).ToString();
		// Gear 0 is reverse and 1 is neutral; higher values are shifted down by one, so Gear 3
		// displays "2".
		switch (car.Gear) 
		{
		case 0:
			gear = "R";
			break;
		case 1:
			gear = "N";
			break;
		default:
			gear = (car.Gear - 1).ToString();
			break;
		}
	}
}
