/*
 * Draws a labeled 3D point as an unrotated square at the spot where the viewport projects it on
 * screen.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

public struct Point3DLabeled
{
	public string Label { get; set; }
	public Vector3 Position;
	public Color Color;

	public Point3DLabeled(Vector3 position, Color color) : this(position, color, null)
	{}

	public Point3DLabeled(Vector3 position, Color color, string label) : this()
	{
		Position = position;
		Color = color;
		Label = label;
	}

	public void Draw(SpriteBatch sb, SpriteFont font, Matrix view, Matrix projection,
		GraphicsDevice gd, Texture2D Pixel, float size)
	{
		// Only screen X and Y are kept. The square's top-left corner sits on the projected point,
		// so it extends right and down by size.
		Vector3 position2 = gd.Viewport.Project(Position, projection, view, Matrix.Identity);
		Vector2 position = new Vector2(position2.X, position2.Y);

		sb.Draw(Pixel, position,
			null,
			Color,
			0,
			Vector2.Zero,
			new Vector2(size, size),
			SpriteEffects.None,
			1);

		if (!string.IsNullOrEmpty(Label))
			sb.DrawString(font, Label, position, Color);
	}
}
