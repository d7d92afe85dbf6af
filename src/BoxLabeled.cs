/*
 * Holds a colored, optionally labeled box whose position, size and rotation are fixed at
 * construction, and draws it as one stretched texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public struct BoxLabeled
{
	public Vector2 Position { get; private set; }
	public string Label  { get; set; }
	public Color Color { get; set; }
	public Vector2 Size { get; private set; }
	public float Rotation { get; private set; }

	public BoxLabeled(Vector2 pos, Vector2 size, Color color)
		: this(pos, size, color, 0, null)
	{ }

	public BoxLabeled(Vector2 pos, Vector2 size, Color color, float rotation, string label)
		: this()
	{
		Position= pos;
		Size = size;
		Rotation = rotation;
		Color = color;
		Label = label;
	}

	public void Draw(SpriteBatch sb, SpriteFont font, Texture2D Pixel)
	{
		// Size is the draw scale, so a 1x1 texture covers Size pixels. The zero origin rotates the
		// box about its top-left corner, while the label is drawn unrotated at that corner.
		sb.Draw(Pixel, Position,
			null,
			Color,
			Rotation,
			Vector2.Zero,
			Size,
			SpriteEffects.None,
			1);

		if (!string.IsNullOrEmpty(Label))
			sb.DrawString(font, Label, Position, Color);
	}

}
