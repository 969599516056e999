using UnityEngine;

/// <summary>
/// Marks an attack, hit or special background object. Its users only need its GameObject and its
/// animation.
/// </summary>
public class Special : MonoBehaviour
{
}
