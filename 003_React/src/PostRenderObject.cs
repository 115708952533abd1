/*
 * After the attached camera renders, including in edit mode, draws the assigned object at the
 * stored world matrix.
 */
using UnityEngine;

namespace React
{
	[ExecuteInEditMode]
	public class PostRenderObject : MonoBehaviour
	{
		public GameObject ObjectToRender { get; set; }

		public Matrix4x4 RenderingWorldMatrix { get; set; }

		protected virtual void OnPostRender()
		{
			if (ObjectToRender != null)
			{
				// Draws one pass with each mesh's own material and ignores the root's local
				// position.
				ObjectRenderer.RenderObject(ObjectToRender, RenderingWorldMatrix);
			}
		}
	}
}
