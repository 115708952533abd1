using System;
using UnityEngine;

namespace React.Tiles
{
	/// <summary>
	/// A position on the tile grid. Two points with the same coordinates are equal and hash
	/// alike, so points can key the lookup of tiles by grid position.
	/// </summary>
	[Serializable]
	public class Point2
	{
		[SerializeField]
		private int _x;
		
		[SerializeField]
		private int _y;
		
		public int X
		{
			get { return _x; }
		}
		
		public int Y
		{
			get { return _y; }
		}
		
		public Point2(int x, int y)
		{
			_x = x;
			_y = y;
		}
		
		/// <summary>
		/// Drops the Z coordinate.
		/// </summary>
		public static explicit operator Point2(Point3 point)
		{
			return new Point2(point.X, point.Y);
		}
		
		public override bool Equals(object obj)
		{
			var other = obj as Point2;
			if (object.ReferenceEquals(other, null)) return false;
			
			return X == other.X && Y == other.Y;
		}
		
		public override int GetHashCode()
		{
			return (X * 397) ^ Y;
		}
		
		public static bool operator ==(Point2 left, Point2 right)
		{
			if (object.ReferenceEquals(left, null)) return object.ReferenceEquals(right, null);
			return left.Equals(right);
		}
		
		public static bool operator !=(Point2 left, Point2 right)
		{
			return !(left == right);
		}
	}
}
