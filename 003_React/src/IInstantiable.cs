/*
 * Declares a callback that receives an object to instantiate and returns a Unity object.
 */
using System;
using UnityEngine;

namespace React
{
	public delegate UnityEngine.Object InstantiateCallback(UnityEngine.Object toInstantiate);
}
