using UnityEngine;

/// <summary>
/// Marks a cloud bush placed in a level; ObjectCounter counts them. It has no behaviour of its own.
/// </summary>
public class CloudBush : MonoBehaviour
{
}
