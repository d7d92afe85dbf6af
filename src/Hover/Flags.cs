/*
 * Defines bit-flag enums: a global compass direction set and a thirteen-value helper set inside
 * Hover.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Each member except None is a distinct power of two, so values combine with bitwise OR; None is
/// zero.
/// </summary>
[Flags]
public enum Direction { None = 0, East = 1, West = 2, North = 4, South = 8, NorthWest = 16, NorthEast = 32, SouthWest = 64, SouthEast = 128, All = 256 }

namespace Hover
{
	[Flags]
	enum artiHelper { none = 0, one = 1, two = 2, three = 4, four = 8, five = 16, six = 32, seven = 64, eight = 128, nine = 256, ten = 512, eleven = 1024, twelse = 2048, thirteen = 4096 }
}
