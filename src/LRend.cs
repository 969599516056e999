/*
 * Leaves a trail behind a moving object by creating a copy of example each time the object has
 * moved 0.03 units. Each copy sits at the previous anchor and faces lookAtObj.
 */
using UnityEngine;

public class LRend : MonoBehaviour
{
	private Transform thisTransform;
	public Transform lookAtObj;
	private Vector3 posZero = Vector3.one;
	private int currentIndex;
	public GameObject example;
	public GameObject lineSegmentContainer;

	public void StartLine()
	{
		thisTransform = transform;
		posZero = transform.position;
	}

	private void AddSegment(int index, Vector3 position)
	{
		if (index == 0)
		{
			position = posZero;
		}

		var obj = (GameObject) Instantiate(example);
		obj.transform.parent = lineSegmentContainer.transform;
		obj.transform.position = position;
		currentIndex++;
		obj.transform.LookAt(lookAtObj);
	}

	private void Update()
	{
		// Script is not running
		if (thisTransform == null)
		{
			return; 
		}

		var distance = Vector3.Distance(posZero, thisTransform.position);

		// Each new segment goes at the last anchor, and the anchor then moves to the current
		// position, spacing segments about 0.03 apart.
		if (distance >= 0.03f)
		{
			AddSegment(currentIndex, posZero);
			posZero = thisTransform.position;
			currentIndex++;
		}
	}
}
