using System;
using UnityEngine;

namespace React
{
	/// <summary>
	/// Marks a <see cref="UnityEngine.LayerMask"/> or <c>enum</c> field to be drawn as a dropdown checkbox in the Unity editor.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class EnumCheckboxFlagsAttribute : PropertyAttribute
	{
		/// <summary>
		/// The enum type whose values the checkbox dropdown lists; the constructor accepts any Type
		/// and does not check it.
		/// </summary>
		public Type EnumType { get; private set; }

		public EnumCheckboxFlagsAttribute(Type enumType)
		{
			EnumType = enumType;
		}
	}
}
