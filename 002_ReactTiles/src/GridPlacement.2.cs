using System;
using UnityEngine;

namespace React.Tiles {
	
	/// <summary>
	///   <para>Specifies where on the grid the tile should be placed.</para>
	/// </summary>
	[Flags]
	public enum AllowedGridPlacement {
		/// <summary>
		///   <para>Places the tile in the center of a square of a grid.</para>
		/// </summary>
		Center = 0x1,
		
		/// <summary>
		///   <para>Places this tile on the edge between two squares of a grid.</para>
		/// </summary>
		Edge = 0x2,

		/// <summary>
		///   <para>Places this tile on a corner between four squares of a grid.</para>
		/// </summary>
		Corner = 0x4
	}

	public enum EdgeCornerFlow {
		Protrudes,
		StaysFlat,
		Recedes
	}
}
