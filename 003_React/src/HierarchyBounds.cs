using UnityEngine;

namespace React
{
	/// <summary>
	/// This is the gameobject version of Unity's <see cref="UnityEngine.Renderer"/> bounds. This shows you the combined
	/// bounds of every <see cref="UnityEngine.Renderer"/> belonging to this <see cref="UnityEngine.GameObject"/> or its children.
	/// </summary>
	[ExecuteInEditMode]
	public class HierarchyBounds : MonoBehaviour
	{
		private Bounds Bounds { get; set; }

		protected virtual void Update()
		{
			// Recomputed every frame, in edit mode too, so the gizmo follows moving or resized
			// children.
			Bounds = FindHierarchyBounds(gameObject);
		}

		protected virtual void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireCube(Bounds.center, Bounds.size); // Show gizmo
		}

		public static Bounds FindHierarchyBounds(GameObject target)
		{
			// With a null target or no renderers the result stays zero-sized at the origin.
			Bounds bounds = new Bounds();

			if (target != null)
			{
				EncapsulateBounds(target.transform, ref bounds);
			}

			return bounds;
		}

		/// <summary>
		/// Depth-first walk that grows bounds to cover every Renderer on target and all its
		/// descendants.
		/// </summary>
		private static void EncapsulateBounds(Transform target, ref Bounds bounds)
		{
			if (target.GetComponent<Renderer>() != null)
			{
				// A zero size marks empty bounds, so the first renderer replaces them instead of
				// stretching from the origin.
				if (bounds.size == Vector3.zero)
				{
					bounds = target.GetComponent<Renderer>().bounds;
				}
				else
				{
					bounds.Encapsulate(target.GetComponent<Renderer>().bounds);
				}
			}

			foreach (Transform child in target)
			{
				EncapsulateBounds(child, ref bounds);
			}
		}
	}
}
