using UnityEngine;

namespace React
{
	/// <summary>
	/// When rendering large amounts of data, it may be more efficient to override materials on the fly for performance reasons. This
	/// method is useful for overriding the texture and properties for your <c>material</c>
	/// </summary>
	/// <param name="assignedMaterial">The material that is assigned to the renderer we are currently targeting.</param>
	/// <returns>The material that will be used for rendering, or <c>null</c> to use the assigned material.</returns>
	public delegate Material MaterialOverrideCallback(Material assignedMaterial);
}
