using UnityEngine;

/// <summary>
/// The script of scene 0. Every other scene stores its target under SceneToLoad and loads scene 0.
/// </summary>
public class SceneLoader : MonoBehaviour
{
	// Build switches, set once when the program starts.
	public static bool isDeveloper = false;
	public static bool isDemo = false;

	private void Start()
	{
		// Falls back to scene 1, the main menu, when SceneToLoad is unset.
		Application.LoadLevel(PlayerPrefs.GetInt("SceneToLoad", 1));
	}
}
