using System;

/// <summary>
/// A pair of integers, such as an encoded tile index and a colour.
/// </summary>
[Serializable]
public struct IntVector2
{
	public int x;
	public int y;

	public IntVector2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}
}
