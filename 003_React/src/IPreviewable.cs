/*
 * Describes an object exposing its name, game object and a settable preview thumbnail.
 */
using UnityEngine;

namespace React
{
	public interface IPreviewable
	{
		string name { get; }

		GameObject gameObject { get; }

		Texture2D PreviewThumbnail { get; set; }
	}
}
