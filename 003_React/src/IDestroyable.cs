using System;
using UnityEngine;

namespace React
{
	/// <summary>
	/// Receives the object to destroy in place of the default destroy logic.
	/// </summary>
	public delegate void DestroyCallback(UnityEngine.Object toDestroy);

	/// <summary>
	/// Allows an <see cref="UnityEngine.Object"/> to be destroyed in custom logic. If an object implements this 
	/// interface, a custom <see cref="DestroyCallback"/> method must be called instead of whatever default
	/// destroy logic your library uses.
	/// </summary>
	public interface IDestroyable
	{
		/// <summary>
		/// Implementers must route their destruction through the supplied callback rather than
		/// destroying themselves.
		/// </summary>
		void Destroy(DestroyCallback destroy);
	}
}
