/*
 * Draws a labeled 3D line segment on screen. Both ends are projected through the viewport, and one
 * texture is stretched and rotated between the projected points.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public struct Line3DLabeled
{
	public Vector3 Start;
	public Vector3 End;
	public string Label { get; set; }
	public Color Color;

	public Line3DLabeled(Vector3 start, Vector3 end, Color color) : this(start, end, color, null)
	{ }

	public Line3DLabeled(Vector3 start, Vector3 end, Color color, string label) : this()
	{
		Start = start;
		End = end;
		Label = label;
		Color = color;
	}

	public void Draw(SpriteBatch sb, SpriteFont font, Matrix view, Matrix projection,
	GraphicsDevice gd, Texture2D Pixel, float thickness)
	{
		// The world matrix is identity, so Start and End are taken as world coordinates. Projected
		// depth is dropped. For example, screen points (10,10) and (13,14) give an edge of (3,4),
		// a length of 5 and an angle of atan2(4,3), about 0.93 radians.
		Vector3 Start2 = gd.Viewport.Project(Start, projection, view, Matrix.Identity);
		Vector3 End2 = gd.Viewport.Project(End, projection, view, Matrix.Identity);
		Vector2 edge = new Vector2(End2.X - Start2.X, End2.Y - Start2.Y);
		Vector2 positionStart = new Vector2(Start2.X, Start2.Y);

		sb.Draw(Pixel, positionStart,
			null,
			Color,
			(float)Math.Atan2(edge.Y, edge.X),
			Vector2.Zero,
			new Vector2(Vector2.Distance(Vector2.Zero, edge), thickness),
			SpriteEffects.None,
			1);

		if (!string.IsNullOrEmpty(Label))
			sb.DrawString(font, Label, positionStart, Color);
	}
}
