using UnityEngine;
using UnityEngine.Rendering;

namespace React
{
	public static class ObjectRenderer
	{
		/// <summary>
		/// Broadcasts a render command to the GPU for rendering.
		/// </summary>
		/// <param name="objectToRender">The object to display on the screen</param>
		/// <param name="position">The local position to display on the screen, this will appear as a child object of the current <c>gameObject</c>, and move with it</param>
		/// <param name="rotation">The local rotation to display on the screen, this will appear as a child object of the current <c>gameObject</c>, and move with it</param>
		/// <param name="scale">The local scale to display on the screen, this will appear as a child object of the current <c>gameObject</c>, and move with it</param>
		/// <param name="overrideMaterial">The material to use for rendering, the default material will be used if this parameter is set to <c>null</c></param>
		public static void RenderObject(GameObject objectToRender, Vector3 position, Quaternion rotation, Vector3 scale, Material overrideMaterial)
		{
			// Uses a single pass and keeps the root's local position.
			RenderObject(objectToRender, Matrix4x4.TRS(position, rotation, scale), 1, overrideMaterial);
		}

		/// <summary>
		/// Broadcasts a render command to the GPU for rendering.
		/// </summary>
		/// <param name="objectToRender">The object to display on the screen</param>
		/// <param name="worldMatrix">The local transformation and final world-coordinates to display the object at on the screen, this will appear as a child object of the current <c>gameObject</c>, and move with it</param>
		/// <param name="passLimit">When rendering with material effects, some materials will have multiple passes. This denotes a maximum number of passes, which is limited by a hardware spec.</param>
		/// <param name="overrideMaterial">The material to use for rendering, the default material will be used if this parameter is set to <c>null</c></param>
		public static void RenderObject(GameObject objectToRender, Matrix4x4 worldMatrix, int passLimit = 1, Material overrideMaterial = null)
		{
			RenderObject(objectToRender, worldMatrix, (assignedMaterial) =>
			{
				// Returning null makes RenderObject fall back to the renderer's shared material.
				if (assignedMaterial == null || overrideMaterial == null)
				{
					return null;
				}

				// Copies the assigned texture onto the shared override material, so every call
				// overwrites its mainTexture.
				overrideMaterial.mainTexture = assignedMaterial.mainTexture;
				return overrideMaterial;
			}, passLimit, true);
		}

		public static void RenderObject(GameObject objectToRender, Matrix4x4 worldMatrix, MaterialOverrideCallback materialOverride, int passLimit, bool ignoreLocalPosition = false)
		{
			Transform transform = objectToRender.transform;
			// Children compose onto their parent's matrix; only the root's own local position can
			// be dropped, and recursive calls never drop it.
			worldMatrix = worldMatrix * Matrix4x4.TRS(ignoreLocalPosition ? Vector3.zero : transform.localPosition, transform.localRotation, transform.localScale); //Respect the original scale

			// Children are drawn before their parent and still draw when the parent has no mesh or
			// renderer.
			foreach (Transform child in transform)
			{
				RenderObject(child.gameObject, worldMatrix, materialOverride, passLimit);
			}

			MeshFilter renderTarget = objectToRender.GetComponent<MeshFilter>();

			if (renderTarget == null || renderTarget.sharedMesh == null)
			{
				return;
			}

			// Only MeshRenderer is drawn; other renderer types are skipped.
			MeshRenderer meshRenderer = objectToRender.GetComponent<Renderer>() as MeshRenderer;

			if (meshRenderer == null)
			{
				return;
			}

			Material renderMaterial = null;

			if (materialOverride != null)
			{
				renderMaterial = materialOverride(meshRenderer.sharedMaterial);
			}

			if (renderMaterial == null)
			{
				renderMaterial = meshRenderer.sharedMaterial;
			}

			if (renderMaterial == null)
			{
				return;
			}

			// Draws at most passLimit passes; a pass whose SetPass fails is skipped and the rest
			// still run.
			for (int i = 0; i < renderMaterial.passCount && i < passLimit; i++)
			{
				if (renderMaterial.SetPass(i))
				{
					Graphics.DrawMeshNow(renderTarget.sharedMesh, worldMatrix);
				}
			}
		}
	}
}
