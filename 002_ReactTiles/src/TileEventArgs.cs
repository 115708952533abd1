using System;

namespace React.Tiles
{
	/// <summary>
	/// Carries the tile that was placed or cleared.
	/// </summary>
	public class TileEventArgs : EventArgs
	{
		public Tile Tile { get; private set; }
		
		public TileEventArgs(Tile tile)
		{
			Tile = tile;
		}
	}
}
