using System;
using Microsoft.Xna.Framework;

/// <summary>
/// A pair of integers, such as a size in pixels or a cell on a grid. It converts to a Vector2, so
/// a Vector2 can be divided by it.
/// </summary>
public struct Point2 : IEquatable<Point2>
{
	public int X;
	public int Y;

	public static readonly Point2 Zero = new Point2(0, 0);

	public Point2(int x, int y)
	{
		X = x;
		Y = y;
	}

	public bool Equals(Point2 other)
	{
		return X == other.X && Y == other.Y;
	}

	public override bool Equals(object obj)
	{
		return obj is Point2 && Equals((Point2)obj);
	}

	public override int GetHashCode()
	{
		return X * 397 ^ Y;
	}

	public static bool operator ==(Point2 a, Point2 b)
	{
		return a.Equals(b);
	}

	public static bool operator !=(Point2 a, Point2 b)
	{
		return !a.Equals(b);
	}

	public static implicit operator Vector2(Point2 p)
	{
		return new Vector2(p.X, p.Y);
	}

	public override string ToString()
	{
		return X + " " + Y;
	}
}
