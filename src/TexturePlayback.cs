/*
 * Plays a named movie onto this object's material in one of two modes chosen by moviePlayback: a
 * MovieTexture loaded from Resources, or frames pushed into a Texture2D by the native
 * UnityQTPlayback library. Start must run first, since it caches the renderer and sets the texture
 * scale or mesh UVs for the mode. PlayMovie then hands off to the mode's play method, which starts
 * a coroutine. That coroutine waits a length looked up in moviesDict by movie name, meanwhile
 * showing only the Movie layer on usedCamera, then restores the default layer and raises
 * FinishedPlaying. StopMovie ends playback early without raising that event.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;


/// <summary>
/// Play movies onto the renderer's texture
/// </summary>
public class TexturePlayback : MonoBehaviour
{

	/// <summary>
	/// Set once Initialize has made this object the shared Instance.
	/// </summary>
	private bool	initialized			= false;
		
	public string defaultLayerMaskName;
	public Camera usedCamera;
	public int movieWidth	   = 1280;
	public int movieHeight	  = 720;
	/// <summary>
	/// Used only by the UnityQTPlayback path: Start makes these sizes the material's texture
	/// scale, and PlayUnityQTMovie the size of the texture it makes.
	/// </summary>
	public int textureWidth	  = 2048;	// Next higher power of two of movieWidth,
	public int textureHeight	 = 1024;	// movieHeight respectively.
	public AudioSource movieTextureAudioSource;
	
	/// <summary>
	/// Start, PlayMovie, StopMovie and PlayingMovie each branch on this value.
	/// </summary>
	public MoviePlayback moviePlayback;
	public enum MoviePlayback {UnityQTPlayback, UnityMovieTexturePlayback};

	/// <summary>
	/// PlayUnityQTMovie treats any nonzero return from SetMovie as an error and then does not start
	/// playback.
	/// </summary>
	[DllImport ("UnityQTPlayback")]
	private static extern int SetMovie(string moviePath, int width, int height, int textureID);

	[DllImport ("UnityQTPlayback")]
	private static extern void UpdateTexture(int textureID);

	[DllImport ("UnityQTPlayback")]
	private static extern void DisposeResources();

	[DllImport ("UnityQTPlayback")]
	private static extern void StartMoviePlaying();

	[DllImport ("UnityQTPlayback")]
	private static extern void StopMoviePlaying();

	[DllImport ("UnityQTPlayback")]
	private static extern bool IsMovieDonePlaying();

	/// <summary>
	/// The texture the native library writes frames into; its name is set to the movie name so
	/// UnityQTMovieLoop can look up the length.
	/// </summary>
	private Texture2D qtTexture			 = null;
	private MovieTexture movieTexture	   = null;
	/// <summary>
	/// Camera background saved by UnityMovieTextureLoop and put back when the movie ends or is
	/// stopped.
	/// </summary>
	private Color cameraColor			   = Color.black;
	/// <summary>
	/// Play length in seconds per movie name. Both loops index it with the texture's name, so a
	/// movie missing here makes the lookup throw KeyNotFoundException.
	/// </summary>
	private Dictionary<string, float>	moviesDict = new Dictionary<string , float>() {
		{"Credits", 65.09f}, {"FranceFinisher", 20.27f}, {"FranceIntro", 275.54f}, {"FranceOutro", 58.41f}, {"IrelandFinisher", 16.94f}, {"IrelandIntro", 164.69f}, {"IrelandOutro", 51.69f}, {"JamaicaFinisher", 22.38f}, {"JamaicaIntro", 121.43f}, {"JamaicaOutro", 26.99f}, {"JapanFinisher", 17.43f}, {"JapanIntro", 130.54f}, {"JapanOutro", 37.01f}, {"MoscowFinisher", 16.7f}, {"MoscowIntro", 119.47f}, {"MoscowOutro", 62.98f}, {"NewYorkFinisher", 26.13f}, {"NewYorkIntro", 101.23f}, {"NewYorkOutro", 62.55f}, {"Splash", 4.99f}, {"Warsaw2Finisher", 20.01f}, {"Warsaw2Intro", 100.27f}, {"Warsaw2Outro", 137.11f}, {"WarsawFinisher", 20.22f}, {"WarsawIntro", 129.54f}, {"WarsawOutro", 63.94f}, {"WildWestFinisher", 19.09f}, {"WildWestIntro", 286.06f}, {"WildWestOutro", 36.65f}, {"Buy", 18.6f}};
	private GUITexture movieGUITexture   = null;
	private Renderer movieRenderer	   = null;
	private float startTime				 = 0.0f;
	/// <summary>
	/// Cameras that InitCameras turned off, so DoneCameras re-enables just those and not cameras
	/// that were already off.
	/// </summary>
	private List<Camera> movieDisabledCams = new List<Camera>();

	public delegate void FinishedPlayingEventHandler();
	/// <summary>
	/// Raised only when a loop runs to its end; StopMovie does not raise it.
	/// </summary>
	public event FinishedPlayingEventHandler FinishedPlaying;

	private static TexturePlayback	instance = null;
	public static TexturePlayback Instance {
		get {
			return instance;
		}
	}
	
	/// <summary>
	/// Initialize Instance.
	/// </summary>
	public void Initialize() {
		// The first object to get past both checks becomes Instance; any later one returns and
		// leaves Instance pointing at the first.
		if (initialized) {
			return;
		}
		
		// If an Instance of the class already exists, return
		if (TexturePlayback.Instance != null) {
			return;
		}
		
		instance = this;
		
		if( instance != null) {
			initialized = true;
		}
	}
	
	void  OnApplicationQuit () {
		// Releases the native library's resources on quit, whichever mode was used.
		DisposeResources();
	}

	
	private void Start() {
		Initialize();
		
		// Cached for the play and stop methods, which therefore rely on Start having run.
		movieRenderer = renderer;

		switch (moviePlayback) {
			case MoviePlayback.UnityMovieTexturePlayback:
				// A MovieTexture fills its whole texture, so no scaling is applied.
				movieRenderer.sharedMaterial.mainTextureScale = new Vector2(1.0f, 1.0f);
				
				MeshFilter mf = GetComponent(typeof(MeshFilter)) as MeshFilter;
				// mesh.uv must match the mesh's vertex count, so this assumes a four-vertex quad.
				Vector2[] uvs = new Vector2[4];
				// Map whole texture onto rectangle
				uvs[0]	  = new Vector2(1f, 0f);
				uvs[1]	  = new Vector2(0f, 0f);
				uvs[2]	  = new Vector2(1f, 1f);
				uvs[3]	  = new Vector2(0f, 1f);
				mf.mesh.uv = uvs;
				mf.mesh.RecalculateNormals();
				
				break;
			case MoviePlayback.UnityQTPlayback:
				// The material shows only the movie-sized region from the texture origin. With the
				// defaults, 1280/2048 = 0.625 across and 720/1024 = 0.703125 up.
				movieRenderer.sharedMaterial.mainTextureScale = new Vector2((float)movieWidth / textureWidth, (float)movieHeight / textureHeight);
				break;		
		}
	}
	
	/// <summary>
	/// Plays the movie.
	/// </summary>
	/// <param name="movieName">Movie name.</param>
	public void PlayMovie(string movieName) {
		switch (moviePlayback) {
			case MoviePlayback.UnityMovieTexturePlayback:
				PlayUnityMovieTexture(movieName);
				break;
			case MoviePlayback.UnityQTPlayback:
				PlayUnityQTMovie(movieName);
				break;
		}
	}
	
	/// <summary>
	/// Play movie in the editor
	/// </summary>
	/// <param name="movieName"></param>
	public void PlayUnityMovieTexture(string movieName) {
		// The loaded texture's name is the key UnityMovieTextureLoop looks up in moviesDict.
		movieTexture = Resources.Load("Movies/" + movieName) as MovieTexture;
		if (movieTexture == null) {
			Debug.LogWarning(String.Format("Movie \"{0}\" not found", movieName));
			return;
		}
		movieRenderer.sharedMaterial.mainTexture = movieTexture;

		// The loop starts this audio source alongside the picture, and StopMovie stops it.
		movieTextureAudioSource.clip = movieTexture.audioClip;
		
		// Started by name so StopMovie can end it with StopCoroutine using the same name.
		StartCoroutine("UnityMovieTextureLoop");
	}

	/// <summary>
	/// Play movie and stream texture directly
	/// </summary>
	/// <param name="movieName"></param>
	public void PlayUnityQTMovie(string movieName) {
		/// Store Movies folder in directory on the same level ad project folder.
		/// Builds .app or .exe as independent as possible.
		int errorCode ;
		string moviePath ;
		// In the editor, dataPath ends in Assets, so /Proj/Assets becomes /Proj/Movies/Name.mp4, a
		// folder next to Assets.
		if (Application.isEditor) {
			moviePath = Application.dataPath;
			moviePath = moviePath.Substring(0, moviePath.LastIndexOf("Assets")) + "Movies";
			moviePath = moviePath + "/" + movieName + ".mp4";
			
		} else {
			// In a build, the last path segment of dataPath is cut off, so /Game/Game_Data gives
			// /Game/Movies/Name.mp4.
			moviePath	 = Application.dataPath.Remove(Application.dataPath.LastIndexOf("/"), Application.dataPath.Length - Application.dataPath.LastIndexOf("/"));
			moviePath	 = moviePath + "/Movies/" + movieName + ".mp4";
		}
		
		qtTexture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGB24, false);
		qtTexture.name = movieName;
		// Uploads the empty texture before its native ID is handed to SetMovie.
		qtTexture.Apply();
		movieRenderer.sharedMaterial.mainTexture = qtTexture;

		errorCode = SetMovie(moviePath, qtTexture.width, qtTexture.height, qtTexture.GetNativeTextureID());

		if (errorCode != 0) {
			Debug.Log("Error " + errorCode + " from SetMovie()");
			return;
		}
		
		// Reached only when SetMovie returned 0.
		StartCoroutine("UnityQTMovieLoop");
	}

	public void StopMovie() {
		switch (moviePlayback) {
			case MoviePlayback.UnityMovieTexturePlayback:
				// Nothing to stop if no movie was loaded or it already ended; the culling mask is
				// then left as it is too.
				if (movieTexture == null || !movieTexture.isPlaying) {
					return;
				}
				movieTexture.Stop();
				movieTextureAudioSource.Stop();
				StopCoroutine("UnityMovieTextureLoop");
				movieRenderer.sharedMaterial.mainTexture = null;
				
				usedCamera.backgroundColor = cameraColor;
				DoneCameras();
				break;
			case MoviePlayback.UnityQTPlayback:
				// The background colour and other cameras are left alone here, since only the
				// MovieTexture loop changes them.
				if (IsMovieDonePlaying()) {
					return;
				}
				StopMoviePlaying();
				StopCoroutine("UnityQTMovieLoop");
				break;
		}
		// Shows only the default layer again, undoing the Movie-layer mask the loops set.
		usedCamera.cullingMask = 1 << LayerMask.NameToLayer(defaultLayerMaskName);
	}

	public bool PlayingMovie {
		get {
			switch (moviePlayback) {
				case MoviePlayback.UnityMovieTexturePlayback:
					if (movieTexture == null) {
						return false;
					}
					return movieTexture.isPlaying;
				case MoviePlayback.UnityQTPlayback:
					// Counts as playing for as long as the native library reports the movie is not
					// done.
					return !IsMovieDonePlaying();
			}
			return false;
		}
	}


	/// <summary>
	/// Turns off the other cameras, starts sound and picture, and blacks out the background; after
	/// 0.3 s it shows only the Movie layer. It then yields each frame until elapsed time exceeds
	/// the table length minus 0.6 s. For Splash (4.99), that is 4.39 s after the mask switch, about
	/// 4.69 s after start.
	/// </summary>
	private IEnumerator UnityMovieTextureLoop() {
		InitCameras();
		movieTextureAudioSource.Play();
		movieTexture.Play();
		
		cameraColor = usedCamera.backgroundColor;
		usedCamera.backgroundColor = Color.black;
		
		yield return new WaitForSeconds(0.3f);
		
		usedCamera.cullingMask = 1 << LayerMask.NameToLayer("Movie");
		startTime = Time.time;
		while (Time.time - startTime <= moviesDict[movieTexture.name] - 0.6f) {
			yield return 0;
		}
		usedCamera.cullingMask = 1 << LayerMask.NameToLayer(defaultLayerMaskName);
		usedCamera.backgroundColor = cameraColor;
		movieTexture.Stop();
		movieTextureAudioSource.Stop();
		movieRenderer.sharedMaterial.mainTexture = null;
		// Raised before DoneCameras, so handlers run while the other cameras are still off.
		if (FinishedPlaying != null) {
			FinishedPlaying();
		}
		DoneCameras();
	}

	private void InitCameras() {
		// Starts empty so that only cameras turned off for this movie are restored.
		movieDisabledCams.Clear();

		foreach (Camera cam in Camera.allCameras) {
			if (cam != usedCamera && cam.enabled) {
				movieDisabledCams.Add(cam);
				cam.enabled = false; 
			}
		}
	}
	private void DoneCameras() {
		foreach (Camera cam in movieDisabledCams) {
			cam.enabled = true;
		}
		movieDisabledCams.Clear();
	}
	
	/// <summary>
	/// Same timing as UnityMovieTextureLoop, but pushes a frame into qtTexture every 0.04 s, about
	/// 25 a second. It leaves other cameras and the background colour untouched.
	/// </summary>
	private IEnumerator UnityQTMovieLoop() {
		StartMoviePlaying();
		
		yield return new WaitForSeconds(0.3f);
		
		usedCamera.cullingMask = 1 << LayerMask.NameToLayer("Movie");
		startTime = Time.time;
		while (Time.time - startTime <= moviesDict[qtTexture.name] - 0.6f) {
			UpdateTexture(qtTexture.GetNativeTextureID());
			yield return new WaitForSeconds(0.04f);
		}
		usedCamera.cullingMask = 1 << LayerMask.NameToLayer(defaultLayerMaskName);
		
		if (FinishedPlaying != null) {
			FinishedPlaying();
		}
	}
}
