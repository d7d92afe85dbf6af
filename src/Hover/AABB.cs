/*
 * Holds a rectangle in float coordinates and tests it against MonoGame's integer Rectangle. Left,
 * Right, Top and Bottom are computed from position and size on each read, and Intersects compares
 * those edges.
 */
using Microsoft.Xna.Framework;

namespace Hover
{
    /// <summary>
    /// An axis-aligned box in floats. Boxes that only touch don't intersect.
    /// </summary>
    struct AABB
    {
        public float X, Y, Width, Height;

        public AABB(Vector2 position, Vector2 size)
            : this(position.X, position.Y, size.X, size.Y) { }

        public AABB(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public float Left { get { return X; } }
        /// <summary>
        /// Right and Bottom are sums rather than stored values, so a negative Width or Height puts
        /// Right left of Left.
        /// </summary>
        public float Right { get { return X + Width; } }
        public float Top { get { return Y; } }
        public float Bottom { get { return Y + Height; } }

        public bool Intersects(Rectangle r)
        {
            // Every comparison is strict. A box at X 0 with width 32 and a Rectangle starting at X
            // 32 share only the line x 32: Left < r.Right holds, but r.Left 32 < Right 32 fails,
            // so the result is false.
            return Left < r.Right && r.Left < Right && Top < r.Bottom && r.Top < Bottom;
        }
    }
}
