/*
 * Shows a loading screen for a named scene, with the background and localized caption of the first
 * matching SceneInfo, then loads the scene asynchronously in a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Loader : MonoBehaviour {
	[Serializable]
	public class SceneInfo {
		public string scene;
		public string background;
		public string text;
	}

	public List<SceneInfo> scenes = new List<SceneInfo>();
	
	public Image backgroundImage;
	public Text infoText;
	
	AsyncOperation async = null;
	
	public void LoadLevel(string levelName)
	{
		foreach (var e in scenes) {
			if (levelName == e.scene) {
				backgroundImage.overrideSprite = Resources.Load<Sprite>(e.background);
				if (!string.IsNullOrEmpty(e.text)) {
					infoText.text = e.text.i18n();
				} else {
					infoText.text = string.Empty;
				}
				break;
			}
		}

		// A scene with no SceneInfo still loads, with the screen left unchanged.
		StartCoroutine("Load", levelName);
	}

	IEnumerator Load(string levelName)
	{
		async = SceneManager.LoadSceneAsync(levelName);
		yield return async;
	}
}
