using System;
using UnityEngine;

namespace React.Tiles
{
	/// <summary>
	/// A position on the tile grid with a third coordinate. Two points with the same coordinates
	/// are equal and hash alike.
	/// </summary>
	[Serializable]
	public class Point3
	{
		[SerializeField]
		private int _x;
		
		[SerializeField]
		private int _y;
		
		[SerializeField]
		private int _z;
		
		public int X
		{
			get { return _x; }
		}
		
		public int Y
		{
			get { return _y; }
		}
		
		public int Z
		{
			get { return _z; }
		}
		
		public Point3(int x, int y, int z)
		{
			_x = x;
			_y = y;
			_z = z;
		}
		
		/// <summary>
		/// Keeps X and Y, with Z at 0.
		/// </summary>
		public static explicit operator Point3(Point2 point)
		{
			return new Point3(point.X, point.Y, 0);
		}
		
		public override bool Equals(object obj)
		{
			var other = obj as Point3;
			if (object.ReferenceEquals(other, null)) return false;
			
			return X == other.X && Y == other.Y && Z == other.Z;
		}
		
		public override int GetHashCode()
		{
			return (((X * 397) ^ Y) * 397) ^ Z;
		}
		
		public static bool operator ==(Point3 left, Point3 right)
		{
			if (object.ReferenceEquals(left, null)) return object.ReferenceEquals(right, null);
			return left.Equals(right);
		}
		
		public static bool operator !=(Point3 left, Point3 right)
		{
			return !(left == right);
		}
		
		public override string ToString()
		{
			return string.Format("({0}, {1}, {2})", X, Y, Z);
		}
	}
}
