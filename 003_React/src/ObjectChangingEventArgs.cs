using System;
using System.Linq;
using UnityEngine;

namespace React
{
	/// <summary>
	/// These <c>eventArgs</c> are thrown when the editor, inspector, or gizmo code is changing the underlying <c>object</c>.
	/// This prevents callers from triggering an infinite change event, namely the <c>OnValidate</c> event.
	/// </summary>
	public class ObjectChangingEventArgs : EventArgs
	{
		/// <summary>
		/// The object being changed, letting handlers skip changes they started themselves and
		/// avoid re-entrant OnValidate.
		/// </summary>
		public UnityEngine.Object ChangingObject { get; private set; }

		public ObjectChangingEventArgs(UnityEngine.Object changingObject)
		{
			ChangingObject = changingObject;
		}
	}
}
