/*
 * Every frame, copies cam's rotation onto each transform in objectArray so they face the camera's
 * way.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
	public Transform[] objectArray;
	public Transform cam;

	private void Start()
	{
	}

	private void Update()
	{
		for (var i = 0; i < objectArray.Length; i++)
		{
			objectArray[i].rotation = cam.transform.rotation;
		}
	}
}
