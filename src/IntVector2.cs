/// <summary>
/// A map cell: x is the column and y the row of the level file.
/// </summary>
public struct IntVector2 {
    public int x;
    public int y;

    // Callers pass Mathf.Round results, so the floats are whole numbers.
    public IntVector2(float x, float y) {
        this.x = (int)x;
        this.y = (int)y;
    }

    public static bool operator ==(IntVector2 a, IntVector2 b) {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(IntVector2 a, IntVector2 b) {
        return !(a == b);
    }

    public override bool Equals(object o) {
        return o is IntVector2 && this == (IntVector2)o;
    }

    public override int GetHashCode() {
        return x * 7919 + y;
    }
}
