/// <summary>
/// Holds two public, mutable integers set by the constructor.
/// </summary>
public class TwoInts
{
	public int One;
	public int Two;

	public TwoInts(int one, int two)
	{
		One = one;
		Two = two;
	}
}
