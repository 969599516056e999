/*
 * Runs the splash sequence: FELogo alone for 2 s, then BFLogo for 2 s. It then plays the "Splash"
 * movie until the movie ends or Space is pressed, stops it, and loads LevelSelector.
 */
using UnityEngine;
using System.Collections;

public class LORVOZALogo : MonoBehaviour {
	
	public Renderer FELogo;
	public Renderer BFLogo;
	
	// Use this for initialization
	void Start () {
		
		BFLogo.enabled = false;
		StartCoroutine("splashEnd");
	}
	
	private IEnumerator splashEnd(){
		yield return new WaitForSeconds(2);
		FELogo.enabled = false;
		BFLogo.enabled = true;
		yield return new WaitForSeconds(2);
		BFLogo.enabled = false;
		yield return null;

	// starting intro movie
		TexturePlayback.Instance.PlayMovie("Splash");
		
		while(TexturePlayback.Instance.PlayingMovie && !Input.GetKeyDown(KeyCode.Space))
		{
			yield return null;
		}
		
		TexturePlayback.Instance.StopMovie();
		Application.LoadLevel((int)Enums.Index.LevelSelector);
	}
}
