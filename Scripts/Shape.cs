using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;

/// <summary>
/// A falling shape: one block per filled cell of its ShapeBitmask mask, on one grid. It falls a
/// slot at a time, moves and turns at the player's request, goes on onto the neighbouring grid when
/// pushed past an edge column, and comes to rest in its grid's slots.
/// </summary>
public class Shape : MonoBehaviour
{
	// A boosted shape falls this many times faster.
	private const float BoostFactor = 20f;

	private GridManager gridManager;
	private ShapeManager shapeManager;
	private ShapeBitmask shapeBitmask;
	private Gameplay gameplay;

	public int type;
	public BlockType blockType;
	public int[,] bitmask;
	public Grid grid;
	public Vector2 slotCoord; // slot of the mask's top-left cell
	public Vector2 restCoord; // where the shape would land

	private int rotation;
	private List<Block> blocks;
	private float fallTimer;
	private bool boostHeld;
	private bool boostFrame;
	private ShapeState pausedState;

	public ShapeState State { get; set; }

	/// <summary>
	/// The state the shape fell in when it came to rest.
	/// </summary>
	public ShapeState LastState { get; private set; }

	private bool IsFalling
	{
		get { return State == ShapeState.Dropping || State == ShapeState.Boosting; }
	}

	private void Awake()
	{
		gridManager = MonoSingleton<GridManager>.Instance;
		shapeManager = MonoSingleton<ShapeManager>.Instance;
		shapeBitmask = Singleton<ShapeBitmask>.Instance;
		gameplay = MonoSingleton<Gameplay>.Instance;
		blocks = new List<Block>();
	}

	private void OnSpawned()
	{
		State = ShapeState.ReadyToDrop;
		LastState = ShapeState.None;
		rotation = 0;
		fallTimer = 0f;
		boostHeld = false;
		boostFrame = false;
	}

	private void OnDespawned()
	{
		// Blocks still held go back to their pool with the shape.
		foreach (Block block in blocks)
		{
			PoolManager.Pools["Blocks"].Despawn(block.transform);
		}
		blocks.Clear();
	}

	public void CreateBlocks(int shapeType, BlockType type)
	{
		this.type = shapeType;
		blockType = type;
		grid = gridManager.CurrentGrid;
		slotCoord = grid.GetSlotCoord(transform.position);
		bitmask = shapeBitmask.GetBitmask(shapeType, rotation);

		Transform prefab = shapeManager.GetBlockPrefab((int)type).transform;
		for (int i = 0; i < 4; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				if (bitmask[i, j] != 0)
				{
					Block block = PoolManager.Pools["Blocks"].Spawn(prefab).GetComponent<Block>();
					block.Initialise(this, i, j);
					blocks.Add(block);
				}
			}
		}
		PlaceBlocks();
		restCoord = grid.GetRestingCoord(bitmask, (int)slotCoord.x, (int)slotCoord.y);

		// The ghost comes in with State None and never falls.
		if (State != ShapeState.None)
		{
			State = ShapeState.Dropping;
		}
	}

	//---------------------------------------------------------------------
	// Puts each block at its cell of the mask, in the mask's order
	//---------------------------------------------------------------------
	public void PlaceBlocks()
	{
		int k = 0;
		for (int i = 0; i < 4; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				if (bitmask[i, j] != 0 && k < blocks.Count)
				{
					blocks[k].UpdateBitmaskCoord(i, j);
					blocks[k].transform.localPosition = new Vector3(j * Grid.SlotSize, -i * Grid.SlotSize, 0.0f);
					blocks[k].transform.localRotation = Quaternion.identity;
					k++;
				}
			}
		}
	}

	private void Update()
	{
		if (!IsFalling)
		{
			return;
		}

		// ShapeSpeed is in slots per second.
		float interval = 1.0f / gameplay.ShapeSpeed;
		fallTimer += Time.deltaTime * ((State == ShapeState.Boosting) ? BoostFactor : 1.0f);
		while (fallTimer >= interval && IsFalling)
		{
			fallTimer -= interval;
			if (grid.CheckSlotConflicts(bitmask, (int)slotCoord.x, (int)slotCoord.y - 1))
			{
				Rest();
			}
			else
			{
				SetSlotCoord((int)slotCoord.x, (int)slotCoord.y - 1);
			}
		}

		// A boost from a drag lasts the frame it came in.
		if (boostFrame)
		{
			boostFrame = false;
			if (!boostHeld && State == ShapeState.Boosting)
			{
				State = ShapeState.Dropping;
			}
		}
	}

	private void SetSlotCoord(int x, int y)
	{
		slotCoord = new Vector2(x, y);
		transform.position = grid.GetPosition(x, y);
		transform.rotation = grid.transform.rotation;
	}

	//---------------------------------------------------------------------
	// The blocks go into the grid's slots and the grid manager takes over
	//---------------------------------------------------------------------
	private void Rest()
	{
		LastState = State;
		State = ShapeState.AtRest;

		foreach (Block block in blocks)
		{
			grid.SetSlot(block, (int)slotCoord.x + block.Data.by, (int)slotCoord.y - block.Data.bx);
			if (LastState == ShapeState.Boosting)
			{
				block.ApplyBoostLandEffect();
			}
		}

		AudioController.Play("ShapeStop");
		shapeManager.RemoveGhostShape();
		shapeManager.LastShape = this;
		gridManager.State = GridState.ClearRows;
	}

	// Called after each move so the camera, the resting place and the ghost follow.
	private void OnMoved()
	{
		gridManager.DoRotation = true;
		restCoord = grid.GetRestingCoord(bitmask, (int)slotCoord.x, (int)slotCoord.y);
		shapeManager.UpdateGhostShape(this);
	}

	public void MoveShape(int dx, int dy)
	{
		if (!IsFalling)
		{
			return;
		}

		int x = (int)slotCoord.x + dx;
		int y = (int)slotCoord.y + dy;
		int left = shapeBitmask.GetLeftBlockColumn(bitmask);
		int right = shapeBitmask.GetRightBlockColumn(bitmask);
		GridDirection direction = GridDirection.None;

		// Past an edge column the shape goes on onto the neighbouring grid, entering at its
		// shared edge column.
		if (x + left < 0)
		{
			direction = GridDirection.Left;
			x = Grid.MaxSlotsX - 1 - right;
		}
		else if (x + right >= Grid.MaxSlotsX)
		{
			direction = GridDirection.Right;
			x = -left;
		}

		Grid target = gridManager.GetGrid(grid, direction);
		if (target.CheckSlotConflicts(bitmask, x, y))
		{
			return;
		}

		if (direction != GridDirection.None)
		{
			grid = target;
			while (gridManager.CurrentGrid != target)
			{
				gameplay.player.RotateView(direction);
			}
		}
		SetSlotCoord(x, y);
		OnMoved();
	}

	public void RotateShape(bool clockwise)
	{
		if (!IsFalling)
		{
			return;
		}

		int newRotation = (rotation + (clockwise ? 1 : 3)) % 4;
		int[,] mask = shapeBitmask.GetBitmask(type, newRotation);
		if (grid.CheckSlotConflicts(mask, (int)slotCoord.x, (int)slotCoord.y))
		{
			return;
		}

		rotation = newRotation;
		bitmask = mask;
		PlaceBlocks();
		OnMoved();
	}

	public void StartBoost()
	{
		boostHeld = true;
		BeginBoost();
	}

	public void StopBoost()
	{
		boostHeld = false;
		if (State == ShapeState.Boosting)
		{
			State = ShapeState.Dropping;
		}
	}

	public void Boost()
	{
		boostFrame = true;
		BeginBoost();
	}

	private void BeginBoost()
	{
		if (State != ShapeState.Dropping)
		{
			return;
		}

		State = ShapeState.Boosting;
		foreach (Block block in blocks)
		{
			block.ApplyBoostEffect();
		}
	}

	public void DoDrop()
	{
		if (!IsFalling)
		{
			return;
		}

		State = ShapeState.InstantDrop;
		SetSlotCoord((int)restCoord.x, (int)restCoord.y);
		Rest();
	}

	public void PauseDrop()
	{
		if (State != ShapeState.Paused)
		{
			pausedState = State;
			State = ShapeState.Paused;
		}
	}

	public void ResumeDrop()
	{
		if (State == ShapeState.Paused)
		{
			State = pausedState;
		}
	}

	public bool HasStoppedAboveTopRow()
	{
		return State == ShapeState.AtRest && blocks.Exists(block => block.IsAboveTopRow);
	}

	//---------------------------------------------------------------------
	// Offset from the shape's slot to the centre of its lowest blocks
	//---------------------------------------------------------------------
	public Vector3 GetCentreBottomOffset()
	{
		int bottom = shapeBitmask.GetBottomBlockRow(bitmask);
		int first = -1;
		int last = -1;
		for (int j = 0; j < 4; j++)
		{
			if (bitmask[bottom, j] != 0)
			{
				if (first < 0)
				{
					first = j;
				}
				last = j;
			}
		}

		return new Vector3(((first + last) * 0.5f + 0.5f) * Grid.SlotSize, -bottom * Grid.SlotSize, 0.0f);
	}

	public void RemoveBlock(Block block)
	{
		block.SetBitmaskSlot(0);
		blocks.Remove(block);
		PoolManager.Pools["Blocks"].Despawn(block.transform);

		if (blocks.Count == 0)
		{
			shapeManager.shapes.Remove(this);
			PoolManager.Pools["Shapes"].Despawn(transform);
		}
	}
}
