using System;

/// <summary>
/// Integer point. As grid dimensions, Width is X and Height is Y.
/// </summary>
[Serializable]
public class Point2DInt
{
	public int X;
	public int Y;

	public Point2DInt(int p_x, int p_y)
	{
		X = p_x;
		Y = p_y;
	}

	public int Width
	{
		get { return X; }
		set { X = value; }
	}

	public int Height
	{
		get { return Y; }
		set { Y = value; }
	}
}
