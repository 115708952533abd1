using System.Collections.Generic;

namespace React.Tiles
{
	/// <summary>
	/// The four tiles next to a grid position: up, right, down and left, read from a layer's
	/// lookup of tiles by grid position.
	/// </summary>
	public class AdjacentTileCollection
	{
		private Point2 _gridPosition;
		private Dictionary<Point2, Tile> _tilesByGridPosition;
		
		public AdjacentTileCollection(Point2 gridPosition, Dictionary<Point2, Tile> tilesByGridPosition)
		{
			_gridPosition = gridPosition;
			_tilesByGridPosition = tilesByGridPosition;
		}
		
		public Point2 GridPosition
		{
			get { return _gridPosition; }
		}
		
		public Tile Up
		{
			get { return GetTile(0, Step(GridPosition.Y)); }
		}
		
		public Tile Right
		{
			get { return GetTile(Step(GridPosition.X), 0); }
		}
		
		public Tile Down
		{
			get { return GetTile(0, -Step(GridPosition.Y)); }
		}
		
		public Tile Left
		{
			get { return GetTile(-Step(GridPosition.X), 0); }
		}
		
		// Cell centres sit on even coordinates. From an even coordinate the next centre is two
		// away; from an odd one, such as an edge between two centres, it is one away.
		private static int Step(int coordinate)
		{
			return (coordinate & 1) == 0 ? 2 : 1;
		}
		
		private Tile GetTile(int offsetX, int offsetY)
		{
			Tile tile;
			_tilesByGridPosition.TryGetValue(new Point2(GridPosition.X + offsetX, GridPosition.Y + offsetY), out tile);
			return tile;
		}
	}
}
