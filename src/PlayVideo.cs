/*
 * Shows a movie texture on this object's RawImage and starts playing it once.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayVideo : MonoBehaviour {
    public MovieTexture movie;
	void Start () {
        GetComponent<RawImage>().texture = movie;
        movie.Play();
    }
	
	void Update () {

    }
}
