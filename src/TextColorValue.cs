/*
 * Pairs a text and a color with three numbers, and can ease the first number toward a target.
 */
using System.Linq;
using Microsoft.Xna.Framework;

public class TextColorValue
{
	public string Text;
	public Color Color;
	public float Value;
	public float Value2;
	public float Value3;

	public TextColorValue(string text, Color color, float value, float value2, float value3)
	{
		Text = text;
		Color = color;
		Value = value;
		Value2 = value2;
		Value3 = value3;
	}

	//innertia ranges from 0 to 1 (0 = no change, 1 = instant)
	public void ChangeValue(float Target, float innertia)
	{
		// Moves Value a fraction of the remaining gap. With inertia 0.25, a start of 0 and a
		// target of 10, it goes to 2.5 and then to 4.375. Value2 and Value3 are never changed
		// here.
		Value += (Target - Value) * innertia;
	}
}
