using UnityEngine;

/// <summary>
/// Marks the camera rig. Its first child is the head.
/// </summary>
public class VRCamera : MonoBehaviour
{
}
