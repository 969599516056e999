/*
 * Starts playing the movie texture shown on this object's GUI texture, if there is one.
 */
using UnityEngine;

public class PlayMovieScript : MonoBehaviour {

	// Use this for initialization
	private void Start () {
		if (guiTexture == null) {
			return; 
		}
		MovieTexture movie = guiTexture.texture as MovieTexture;
		if (movie != null)
		{
			movie.Play();
		}
	}
}
