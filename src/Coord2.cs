/// <summary>
/// Mutable pair of integer x and y values, both set by the constructor.
/// </summary>
public class Coord2
{
	public int x;
	public int y;

	public Coord2(int _x, int _y) {
		x = _x;
		y = _y;
	}
}
