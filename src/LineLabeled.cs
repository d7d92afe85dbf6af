/*
 * Holds a labeled 2D line segment and draws it as one texture stretched to its length and rotated
 * to its angle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public struct LineLabeled
{
	public Vector2 Start { get; private set; }
	public Vector2 End { get; private set; }
	public string Label { get; set; }
	public Color Color { get; set; }

	public float Rotation { get; private set; }
	public float Length { get; private set; }

	public LineLabeled(Vector2 start, Vector2 end, Color color) : this(start, end, color, null)
	{ }

	public LineLabeled(Vector2 start, Vector2 end, Color color, string label) : this()
	{
		Start = start;
		End = end;

		// Start and End have private setters, so angle and length are computed once here. For
		// example, (0,0) to (0,10) gives a rotation of π/2 and a length of 10. This line draws at
		// layer depth 0, while the other shapes use 1.
		var edge = new Vector2(end.X - start.X, end.Y - start.Y);
		this.Rotation = (float)Math.Atan2(edge.Y, edge.X);

		Length = Vector2.Distance(start, end);

		Color = color;
		Label = label;
	}
	public void Draw(SpriteBatch sb, SpriteFont font, Texture2D Pixel, float thickness)
	{
		sb.Draw(Pixel, Start,
			null,
			Color,
			Rotation,
			Vector2.Zero,
			new Vector2(Length, thickness),
			SpriteEffects.None,
			0);

		if (!string.IsNullOrEmpty(Label))
			sb.DrawString(font, Label, Start, Color);
	}
}
