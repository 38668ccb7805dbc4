/*
 * Identifies a tile by grid cell X, Y and a Side value. Side 0 prints as Lower and any other value
 * as Upper. Equality compares all three fields, and TileLocationComparer gives the same equality
 * with a matching hash for hash-based collections.
 */
using System.Collections.Generic;

public struct TileLocation
{
    public int X;
    public int Y;
    public int Side;

    public TileLocation(int x, int y, int side)
    {
        this.X = x;
        this.Y = y;
        this.Side = side;
    }

    public override string ToString()
    {
        return "(" + X + "," + Y + ")-" + (Side == 0 ? "Lower" : "Upper");
    }

    /// <summary>
    /// This overloads object.Equals rather than overriding it, so boxed comparisons and the default
    /// hash code don't use it.
    /// </summary>
    public bool Equals(TileLocation other)
    {
        return (other.X == X && other.Y == Y && other.Side == Side);
    }
}

public class TileLocationComparer : IEqualityComparer<TileLocation>
{
    public bool Equals(TileLocation x, TileLocation y)
    {
        if (x.Side != y.Side)
        {
            return false;
        }
        if (x.X != y.X)
        {
            return false;
        }
        if (x.Y != y.Y)
        {
            return false;
        }

        return true;
    }

    public int GetHashCode(TileLocation obj)
    {
        // Equal locations always give equal hashes. Multiplying by 23 at each step makes field
        // order matter, so (1,2) and (2,1) hash differently.
        int hash = 17;
        hash = hash * 23 + obj.X;
        hash = hash * 23 + obj.Y;
        hash = hash * 23 + obj.Side;
        return hash;
    }
}
