/// <summary>
/// The seven four-block shapes, each in four rotations, as 4 x 4 masks indexed [row, column]. Row 0
/// is the top row: a cell of row i lies i slots below the shape's slot y.
/// </summary>
public class ShapeBitmask : Singleton<ShapeBitmask>
{
	private const int MaskSize = 4;

	// Each rotation is four rows of four cells; the next rotation is a quarter turn on.
	// Types 4 and 5 are the S and Z shapes, which never open a game.
	private static readonly string[][] shapes =
	{
		// 0: I
		new string[] { "0000111100000000", "0010001000100010", "0000000011110000", "0100010001000100" },
		// 1: J
		new string[] { "1000111000000000", "0110010001000000", "0000111000100000", "0100010011000000" },
		// 2: L
		new string[] { "0010111000000000", "0100010001100000", "0000111010000000", "1100010001000000" },
		// 3: O
		new string[] { "0110011000000000", "0110011000000000", "0110011000000000", "0110011000000000" },
		// 4: S
		new string[] { "0110110000000000", "0100011000100000", "0000011011000000", "1000110001000000" },
		// 5: Z
		new string[] { "1100011000000000", "0010011001000000", "0000110001100000", "0100110010000000" },
		// 6: T
		new string[] { "0100111000000000", "0100011001000000", "0000111001000000", "0100110001000000" }
	};

	//---------------------------------------------------------------------
	// A fresh copy each time, as blocks write into their own shape's mask
	//---------------------------------------------------------------------
	public int[,] GetBitmask(int shape, int rotation)
	{
		string cells = shapes[shape][rotation];
		int[,] mask = new int[MaskSize, MaskSize];
		for (int i = 0; i < MaskSize; i++)
		{
			for (int j = 0; j < MaskSize; j++)
			{
				mask[i, j] = cells[i * MaskSize + j] == '1' ? 1 : 0;
			}
		}

		return mask;
	}

	public int GetLeftBlockColumn(int[,] mask)
	{
		for (int j = 0; j < MaskSize; j++)
		{
			if (IsColumnFilled(mask, j))
			{
				return j;
			}
		}

		return 0;
	}

	public int GetRightBlockColumn(int[,] mask)
	{
		for (int j = MaskSize - 1; j >= 0; j--)
		{
			if (IsColumnFilled(mask, j))
			{
				return j;
			}
		}

		return 0;
	}

	public int GetTopBlockRow(int[,] mask)
	{
		for (int i = 0; i < MaskSize; i++)
		{
			if (IsRowFilled(mask, i))
			{
				return i;
			}
		}

		return 0;
	}

	public int GetBottomBlockRow(int[,] mask)
	{
		for (int i = MaskSize - 1; i >= 0; i--)
		{
			if (IsRowFilled(mask, i))
			{
				return i;
			}
		}

		return 0;
	}

	private bool IsRowFilled(int[,] mask, int row)
	{
		for (int j = 0; j < MaskSize; j++)
		{
			if (mask[row, j] != 0)
			{
				return true;
			}
		}

		return false;
	}

	private bool IsColumnFilled(int[,] mask, int column)
	{
		for (int i = 0; i < MaskSize; i++)
		{
			if (mask[i, column] != 0)
			{
				return true;
			}
		}

		return false;
	}
}
