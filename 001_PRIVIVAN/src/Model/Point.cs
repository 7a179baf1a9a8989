using System;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// A field of the battle grid. Equal by value, so it can key a dictionary; == stays a
	/// reference test.
	/// </summary>
	[Serializable]
	public class Point {
		public int X;
		public int Y;

		public Point() {
		}

		public Point(int x, int y) {
			X = x;
			Y = y;
		}

		public override bool Equals(object obj) {
			Point p = obj as Point;
			return p != null && p.X == X && p.Y == Y;
		}

		public override int GetHashCode() {
			return X * 397 ^ Y;
		}

		public override string ToString() {
			return "(" + X + "," + Y + ")";
		}
	}
}
