/*
 * Holds a labeled 2D point and draws it as a scaled texture at its position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public struct PointLabeled
{
	public Vector2 Position { get; private set; }
	public string Label { get; set; }
	public Color Color { get; set; }
	public float Rotation { get; private set; }

	public PointLabeled(Vector2 pos, Color color)
		: this(pos, color, 0, null)
	{ }

	public PointLabeled(Vector2 pos, Color color, float rotation, string label)
		: this()
	{
		Position = pos;
		Rotation = rotation;
		Color = color;
		Label = label;
	}

	public void Draw(SpriteBatch sb, SpriteFont font, Texture2D Pixel, float size)
	{
		// The single float size scales both axes evenly, and Rotation turns the square about its
		// top-left corner.
		sb.Draw(Pixel, Position,
			null,
			Color,
			Rotation,
			Vector2.Zero,
			size,
			SpriteEffects.None,
			1);

		if (!string.IsNullOrEmpty(Label))
			sb.DrawString(font, Label, Position, Color);
	}

}
