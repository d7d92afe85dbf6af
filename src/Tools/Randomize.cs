/*
 * Provides random helpers built on one shared Random. The overloads build on each other: Float
 * wraps Double, ranges and colors wrap Int, and vectors combine Float calls. The extension
 * versions at the end do the same jobs with a Random the caller supplies.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Tools
{
	public static class Randomize
	{
		public static Random Random = new Random();

		public static bool Bool()
		{
			return Random.Next(2) == 0;
		}

		public static int Int()
		{
			return Random.Next();
		}

		public static int Int(int maxValue)
		{
			// maxValue is exclusive, so Int(3) returns 0, 1 or 2.
			return Random.Next(maxValue);
		}

		public static int Int(int minValue, int maxValue)
		{
			return Random.Next(minValue, maxValue);
		}

		public static double Double()
		{
			return Random.NextDouble();
		}

		public static float Float()
		{
			return (float)Double();
		}

		public static float Float(float maxValue)
		{
			return Float() * maxValue;
		}

		public static float Float(float minValue, float maxValue)
		{
			// This yields values in [min, max). For example, min 2, max 6 and a base value of 0.5
			// give 0.5*4+2, which is 4.
			return Float(maxValue - minValue) + minValue;
		}

		public static Color Color()
		{
			// The upper bound is exclusive, so each channel ranges from 0 to 254.
			return new Color((byte)Int(0, 0xff), (byte)Int(0, 0xff), (byte)Int(0, 0xff));
		}

		public static Color Color(int minValue, int maxValue)
		{
			return new Color((byte)Int(minValue, maxValue), (byte)Int(minValue, maxValue), (byte)Int(minValue, maxValue));
		}

		public static Color Color(int minValue, int maxValue, int minHighValue)
		{
			Color ret = Color(minValue, maxValue);
			// If any channel falls below minHighValue, exactly one channel is chosen at random
			// (Int(1,4) gives 1 to 3) and set to minHighValue. For example, (50,80,20) with 200
			// may become (50,200,20), so only one raised channel is guaranteed.
			if (!(ret.R >= minHighValue && ret.G >= minHighValue && ret.B >= minHighValue))
			{
				var Ind = Int(1, 4);
				if (Ind == 1)
					ret = new Color((byte)minHighValue, ret.G, ret.B);
				else if (Ind == 2)
					ret = new Color(ret.R, (byte)minHighValue, ret.B);
				else if (Ind == 3)
					ret = new Color(ret.R, ret.G, (byte)minHighValue);
			}
			return ret;
		}

		public static Vector2 Vector2(float minValue, float maxValue)
		{
			return new Vector2(Float(minValue, maxValue), Float(minValue, maxValue));
		}

		public static Vector2 Vector2(float minX, float maxX, float minY, float maxY)
		{
			return new Vector2(Float(minX, maxX), Float(minY, maxY));
		}

		public static Vector3 Vector3(float minValue, float maxValue)
		{
			return new Vector3(Vector2(minValue, maxValue), Float(minValue, maxValue));
		}

		public static Vector3 Vector3D2(float minValue, float maxValue)
		{
			// Y is always zero, so the point lies in the XZ plane.
			return new Vector3(Float(minValue, maxValue), 0, Float(minValue, maxValue));
		}

		public static Vector2 Vector2Direction()
		{
			Vector2 ret = new Vector2(((float)Random.NextDouble() * 2) - 1, ((float)Random.NextDouble() * 2) - 1);
			ret.Normalize();
			return ret;
		}

		public static T FromArray<T>(T[] Array)
		{
			// On an empty array, Int(0) returns 0 and the index throws.
			return Array[Int(Array.Length)];
		}

		public static T FromList<T>(List<T> List)
		{
			return List[Int(List.Count)];
		}

		public static char Letter()
		{
			return (char)('a' + Int(26));
		}

		/// <summary>
		/// These extensions mirror the static helpers but draw from the given Random instead of the
		/// shared one.
		/// </summary>
		public static float NextFloat(this Random rnd)
		{
			return (float)rnd.NextDouble();
		}
		public static float NextFloat(this Random rnd, float maxValue)
		{
			return (float)(rnd.NextDouble() * maxValue);
		}
		public static float NextFloat(this Random rnd, float minValue, float maxValue)
		{
			return (float)(minValue + rnd.NextDouble() * (maxValue - minValue));
		}
		public static T FromArray<T>(this Random rnd, T[] Array)
		{
			return Array[rnd.Next(Array.Length)];
		}
		public static T FromList<T>(this Random rnd, List<T> List)
		{
			return List[rnd.Next(List.Count)];
		}
		public static char Letter(this Random rnd)
		{
			return (char)('a' + rnd.Next(26));
		}
	}
}
