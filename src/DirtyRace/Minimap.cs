/*
 * Places car and finish-line icons on a minimap by mapping world X and Z into this RectTransform;
 * minPos and maxPos hold the world X and Z bounds. AddCar clones the player or enemy template for
 * each car, and Update moves every icon each frame. Init recomputes the scale and destroys
 * existing icons.
 */
using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
	public class Minimap : MonoBehaviour
	{
		public Vector2 minPos;
		public Vector2 maxPos;
		public GameObject enemy;
		public GameObject player;
		public GameObject finishLine;

		private float	sizeX = 0;
		private float	sizeY = 0;
		private float	deltaX = 0;
		private float	deltaY = 0;

		private Dictionary<CarLogic, Image> cars = new Dictionary<CarLogic, Image>();

		private void Awake()
		{
			if (enemy == null) Log.Instance.Warn("Minimap: enemy icon not set!");
			if (player == null) Log.Instance.Warn("Minimap: player icon not set!");
			if (finishLine == null) Log.Instance.Warn("Minimap: finish line icon not set!");

			enemy.SetActive(false);
			player.SetActive(false);
			
			Init();
		}
		
		public void Init()
		{
			sizeX = gameObject.GetComponent<RectTransform>().sizeDelta.x;
			sizeY = gameObject.GetComponent<RectTransform>().sizeDelta.y;
			// deltaX folds minPos in, so minPos.x lands at -sizeX/2 and maxPos.x at +sizeX/2. For
			// minPos.x -100, maxPos.x 300 and sizeX 200, deltaX is 0.25 and world x 100 maps to 0.
			deltaX = 0.5f + minPos.x / (maxPos.x - minPos.x);
			deltaY = 0.5f + minPos.y / (maxPos.y - minPos.y);

			foreach (KeyValuePair<CarLogic, Image> pair in cars)
			{
				Destroy(pair.Value.gameObject);
			}
			cars.Clear();
		}
		
		private void Update()
		{
			foreach (KeyValuePair<CarLogic, Image> pair in cars)
			{
				Vector3 pos = pair.Key.gameObject.transform.position;
				float x = (pos.x / (maxPos.x - minPos.x) - deltaX) * sizeX;
				float y = (pos.z / (maxPos.y - minPos.y) - deltaY) * sizeY;
				pair.Value.rectTransform.anchoredPosition = new Vector2(x, y);
			}
		}

		public void AddFinishLine(Vector3 finish, Vector3 vector)
		{
			finishLine.transform.SetParent(transform, false);
			finishLine.SetActive(true);
			Image finishImage = finishLine.GetComponent<Image>();
			if (finishImage != null)
			{
				finishImage.rectTransform.SetSiblingIndex(0);

				// рассчитаем координаты финиша
				//
				float x = (finish.x / (maxPos.x - minPos.x) - deltaX) * sizeX;
				float y = (finish.z / (maxPos.y - minPos.y) - deltaY) * sizeY;
				finishImage.rectTransform.anchoredPosition = new Vector2(x, y);

				// Рассчитываем угол поворота
				Vector2 v = new Vector2(vector.x - finish.x, vector.z - finish.z);
				var v1 = new Vector2(0f, 1f);
				var angle = Vector2.Angle(v, v1);
				// The cross product's z equals v.x, so directions with positive x are measured the
				// other way round. v (1,0) gives 270, which becomes 360 after the 90 offset; v
				// (-1,0) gives 90, which becomes 180.
				if (Vector3.Cross(v, v1).z > 0)
					angle = 360f - angle;
				finishImage.rectTransform.localRotation = Quaternion.Euler(0f, 0f, angle + 90);
			}
		}

		public void AddCar(CarLogic car)
		{
			GameObject go;
			if (car.Driver.isPlayer)
			{
				go = Instantiate(player) as GameObject;
			}
			else
			{
				go = Instantiate(enemy) as GameObject;
			}
			go.transform.SetParent(transform, false);
			go.name = car.name;
			go.SetActive(true);
			Image goImage = go.GetComponent<Image>();
			goImage.rectTransform.SetSiblingIndex(0);

			// Adding the same car again replaces its entry, and Clear only empties the dictionary
			// without destroying icons.
			cars[car] = goImage;
		}

		public void Clear()
		{
			cars?.Clear();
		}
	}
}
