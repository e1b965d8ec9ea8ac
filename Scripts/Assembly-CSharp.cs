/// <summary>
/// Block state.
/// </summary>
public enum BlockState
{
	/**
	 * Normal. */
	Normal,

	/**
	 * DroppingFromRest. */
	DroppingFromRest
}

/// <summary>
/// Block type.
/// </summary>
public enum BlockType
{
	/**
	 * Blue. */
	Blue,

	/**
	 * DarkGreen. */
	DarkGreen,

	/**
	 * Green. */
	Green,

	/**
	 * LightBlue. */
	LightBlue,

	/**
	 * Purple. */
	Purple,

	/**
	 * Red. */
	Red,

	/**
	 * White. */
	White,

	/**
	 * Yellow. */
	Yellow,

	/**
	 * Grey. */
	Grey,

	/**
	 * Ghost. */
	Ghost,

	/**
	 * None. */
	None
}

/// <summary>
/// Dialog response.
/// </summary>
public enum DialogResponse
{
	/**
	 * None. */
	None,

	/**
	 * Yes. */
	Yes,

	/**
	 * No. */
	No
}

/// <summary>
/// Game state.
/// </summary>
public enum GameState
{
	/**
	 * None. */
	None,

	/**
	 * StartMenu. */
	StartMenu,

	/**
	 * MainMenu. */
	MainMenu,

	/**
	 * StartGame. */
	StartGame,

	/**
	 * PlayGame. */
	PlayGame,

	/**
	 * Pause. */
	Pause
}

/// <summary>
/// Grid direction.
/// </summary>
public enum GridDirection
{
	/**
	 * None. */
	None,

	/**
	 * Left. */
	Left,

	/**
	 * Right. */
	Right,

	/**
	 * Bottom. */
	Bottom
}

/// <summary>
/// Grid state.
/// </summary>
public enum GridState
{
	/**
	 * Dormant. */
	Dormant,

	/**
	 * StartDrop. */
	StartDrop,

	/**
	 * Dropping. */
	Dropping,

	/**
	 * EndDrop. */
	EndDrop,

	/**
	 * NextShape. */
	NextShape,

	/**
	 * Normal. */
	Normal,

	/**
	 * ClearRows. */
	ClearRows,

	/**
	 * ClearingRows. */
	ClearingRows,

	/**
	 * DropRows. */
	DropRows,

	/**
	 * DroppingRows. */
	DroppingRows
}

/// <summary>
/// The values are set explicitly, so they stay fixed if members are reordered or added, and only
/// these numbers count when a Layer is cast to int. No member is zero, so default(Layer) matches no
/// named value.
/// </summary>
public enum Layer
{
	MainMenu = 11,
	Hud = 16
}

/// <summary>
/// Menu state.
/// </summary>
public enum MenuState
{
	/**
	 * Main. */
	Main,

	/**
	 * WorldSelect. */
	WorldSelect,

	/**
	 * Options. */
	Options,

	/**
	 * Help. */
	Help,

	/**
	 * Credits. */
	Credits,

	/**
	 * HighScores. */
	HighScores,

	/**
	 * CameraFly. */
	CameraFly,

	/**
	 * StartGame. */
	StartGame
}

/// <summary>
/// Play state.
/// </summary>
public enum PlayState
{
	/**
	 * HandleVesselDrop. */
	HandleVesselDrop,

	/**
	 * Countdown. */
	Countdown,

	/**
	 * PlayGame. */
	PlayGame,

	/**
	 * Paused. */
	Paused,

	/**
	 * WorldUnlocked. */
	WorldUnlocked,

	/**
	 * Buy. */
	Buy,

	/**
	 * EndGame. */
	EndGame,

	/**
	 * LoadNextWorld. */
	LoadNextWorld,

	/**
	 * FadeAndExitGame. */
	FadeAndExitGame,

	/**
	 * Wait. */
	Wait,

	/**
	 * WaitForTap. */
	WaitForTap,

	/**
	 * WaitForConfirmation. */
	WaitForConfirmation
}

/// <summary>
/// Player state.
/// </summary>
public enum PlayerState
{
	/**
	 * Stationary. */
	Stationary,

	/**
	 * Moving. */
	Moving
}

/// <summary>
/// Portal state.
/// </summary>
public enum PortalState
{
	/**
	 * Dormant. */
	Dormant,

	/**
	 * WaitToActivate. */
	WaitToActivate,

	/**
	 * Active. */
	Active
}

/**
 * Saved grid. */
public struct SavedGrid
{
	/**
	 * Height. */
	public int height;

	/**
	 * Width. */
	public int width;

	/**
	 * Blocks of the grid. */
	public int[] blocks;
}

/// <summary>
/// Shape direction.
/// </summary>
public enum ShapeDirection
{
	/**
	 * Left. */
	Left,

	/**
	 * Right. */
	Right
}

/// <summary>
/// The values are implicit and follow declaration order, so inserting, removing or moving a member
/// renumbers every member after it. Any value kept or compared as an integer would then point at a
/// different state.
/// </summary>
public enum ShapeState
{
	/// <summary>
	/// Being first, None is zero, so an unset ShapeState field or a freshly allocated array element
	/// reads as None.
	/// </summary>
	None,
	ReadyToDrop,
	Dropping,
	InstantDrop,
	Boosting,
	LockDelay,
	AtRest,
	DropFromRest,
	DroppingFromRest,
	Paused
}

/// <summary>
/// Slot state.
/// </summary>
public enum SlotState
{
	/**
	 * Empty. */
	Empty,

	/**
	 * Occupy. */
	Occupy
}
