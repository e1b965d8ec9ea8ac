/*
 * Turns scoring events into point increments. Awake copies the eight row rewards, editable in the
 * inspector, into a lookup table. Each bonus method scales its base amount by the current world
 * number plus one, which it reads from Gameplay. Row scores get a further raise when the last
 * shape ended in its boosting state.
 */
using UnityEngine;

public class Scoring : MonoSingleton<Scoring> {

	// primitive rows completed scoring, world 1
	public int rowComplete_1 = 50;
	public int rowComplete_2 = 100;
	public int rowComplete_3 = 300;
	public int rowComplete_4 = 800;
	public int rowComplete_5 = 1200;
	public int rowComplete_6 = 2400;
	public int rowComplete_7 = 4800;
	public int rowComplete_8 = 6400;

	public int levelUp = 1000;
	public int worldUnlocked = 4000;
	public float boostMultiplier = 1.2f;

	private Gameplay gameplay;
	private ShapeManager shapeManager;

	/// <summary>
	/// Index n holds the reward for clearing n+1 rows at once. It is filled in Awake, so changes to
	/// the rowComplete fields after Awake are not picked up.
	/// </summary>
	private int[] rowsCompletedScores;
	private const int MaxRows = 8;

    //---------------------------------------------
	// Awake is called when the script instance
	// is being loaded
	//---------------------------------------------
	void Awake () 
	{
		gameplay = MonoSingleton<Gameplay>.Instance;
		shapeManager = MonoSingleton<ShapeManager>.Instance;
		rowsCompletedScores = new int[MaxRows];
		rowsCompletedScores[0] = rowComplete_1;
		rowsCompletedScores[1] = rowComplete_2;
		rowsCompletedScores[2] = rowComplete_3;
		rowsCompletedScores[3] = rowComplete_4;
		rowsCompletedScores[4] = rowComplete_5;
		rowsCompletedScores[5] = rowComplete_6;
		rowsCompletedScores[6] = rowComplete_7;
		rowsCompletedScores[7] = rowComplete_8;
	}

	//---------------------------------------------
	// used when rows completed
	//
	//---------------------------------------------
	public int IncreaseByRowsCompleted(int rowsCompleted)
	{
		// limit to MaxRows
		if (rowsCompleted <= 0 || rowsCompleted > MaxRows)
		{
			// Counts of zero or less, or above eight, would fall outside the table, so they earn
			// nothing.
			return 0;
		}

		// The world number is zero-based, so world 0 uses the base values. Example: 3 rows in
		// world 1 gives 300 * 2 = 600.
		float multiplier = gameplay.worldNo + 1;
		int scoreIncrement = (int)(rowsCompletedScores[rowsCompleted-1] * multiplier);

		// add further points if boosted-down
		if (shapeManager.LastShape != null && shapeManager.LastShape.LastState == ShapeState.Boosting)
		{
			// Continuing the example, a boosted finish gives 600 * 1.2 = 720, and the int cast
			// truncates any fraction.
			scoreIncrement = (int)(scoreIncrement * boostMultiplier);
		}

		return scoreIncrement;
	}

	//---------------------------------------------
	// used when level up
	//
	//---------------------------------------------
	public int IncreaseByLevelUpBonus()
	{
		// Example: world 2 gives 1000 * 3 = 3000.
		return levelUp * (gameplay.worldNo + 1);
	}

	//---------------------------------------------
	// used when new world unlocked
	//
	//---------------------------------------------
	public int IncreaseByWorldUnlockedBonus()
	{
		return worldUnlocked * ( gameplay.worldNo + 1);
	}

}
