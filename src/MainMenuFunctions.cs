/*
 * Lets other objects show or hide one Pinezka entry of MainMenu.Instance by its index.
 */
using UnityEngine;

public class MainMenuFunctions : MonoBehaviour
{
	
	public MainMenuFunctions()
	{
		
	}
	
	public void PinezkaActive(int val)	
	{ 
		MainMenu.Instance.Pinezka[val].gameObject.SetActiveRecursively(true);			
	}
	
	public void PinezkaDisactive(int val)	
	{ 
		MainMenu.Instance.Pinezka[val].gameObject.SetActiveRecursively(false);			
	}
	
	
}
