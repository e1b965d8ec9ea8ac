using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using PathologicalGames;

public class ShapeManager : MonoSingleton<ShapeManager>
{
	/// <summary>
	/// Each of the seven shape types goes into the queue this many times per refill, so 1 gives a
	/// bag of seven.
	/// </summary>
	private const int ShapeMultiples = 1; // The number of multiples that make up the shapes queue

	private GridManager			gridManager;
	private ShapeBitmask		shapeBitmask;
	private Gameplay			gameplay;

	public GameObject[]			blockPrefabs;
	public GameObject			shapePrefab;
	/// <summary>
	/// Ghost shape that shows the placement preview.
	/// </summary>
	public Shape				GhostShape { get; private set; }
	public List<Shape>			shapes;
	private List<int>			shapesQueue;

	public float				shapeTimer;
	/// <summary>
	/// True if it is the first shape to drop.
	/// </summary>
	private bool				isFirstShape;

	/// <summary>
	/// Current dropping shape.
	/// </summary>
	public Shape				CurrentShape { get; set; }

	/// <summary>
	/// Shape that just landed, to be cleared at next shape spawning cycle if there is no clear on land.
	/// </summary>
	public Shape				LastShape { get; set; }


	private void Awake()
	{
		gridManager		= MonoSingleton<GridManager>.Instance;
		shapeBitmask	= Singleton<ShapeBitmask>.Instance;
		gameplay		= MonoSingleton<Gameplay>.Instance;

		shapes			= new List<Shape>();
		shapesQueue = new List<int>();
		Reset();
	}


	/// <summary>
	/// Reset this instance.
	/// </summary>
	public void Reset()
	{
		// The ghost is not kept in shapes, so it is despawned on its own.
		RemoveGhostShape();
		ResetShapesQueue();
		foreach (Shape shape in shapes)
		{
			PoolManager.Pools["Shapes"].Despawn(shape.transform);
		}
		shapes.Clear();

		shapeTimer		= gameplay.ShapeCreateDelay;
		GhostShape		= null;
		CurrentShape	= null;
		LastShape		= null;
		shapeTimer = 0.0f;

		isFirstShape	= true;
	}


	private void ResetShapesQueue()
	{
		shapesQueue.Clear();
		for (int i = 0; i < 7; i++)
		{
			for (int j = 0; j < ShapeMultiples; j++)
			{
				shapesQueue.Add(i);
			}
		}
	}


	/// <summary>
	/// Gets a random shape from shapes queue.
	/// </summary>
	/// <returns>The shape's index, from 0 to 6</returns>
	public int GetFromShapesQueue()
	{
		// Refill only when the bag is empty, so all seven types are dealt once before any type
		// repeats.
		if (!shapesQueue.Any())
		{
			ResetShapesQueue();
		}

		// The integer overload of Random.Range excludes the upper bound, so the index is always
		// valid.
		int randomIndex = Random.Range(0, shapesQueue.Count);
		int shape = shapesQueue[randomIndex];
		shapesQueue.RemoveAt(randomIndex);

		return shape;
	}


	private int GetFirstShape()
	{
		// The opening piece is never type 4 or 5. It is taken out of the bag, so that bag still
		// deals each type once.
		var queue = new int[] { 0, 1, 2, 3, 6 };
		int index = Random.Range(0, queue.Length);
		// This depends on the chosen type still being in the queue. Otherwise FindIndex gives -1
		// and RemoveAt throws.
		shapesQueue.RemoveAt(shapesQueue.FindIndex(x => x == queue[index]));
		isFirstShape = false;
		return queue[index];
	}


	public GameObject GetBlockPrefab(int index)
	{
		if (index < 0 || index >= blockPrefabs.Length)	return null;
		else return blockPrefabs[index];
	}


	/// <summary>
	/// Creates a shape with predefined block type.
	/// </summary>
	/// <returns>The shape.</returns>
	/// <param name="shapeType">Shape type.</param>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	public Shape CreatePredefinedShape(int shapeType, int x, int y)
	{
		// Each type has a fixed colour. Any type outside 0 to 6 gives null.
		switch (shapeType)
		{
		case 0:
			return CreateShape(shapeType, BlockType.Red, x, y);
		case 1:
			return CreateShape(shapeType, BlockType.Blue, x, y);
		case 2:
			return CreateShape(shapeType, BlockType.Green, x, y);
		case 3:
			return CreateShape(shapeType, BlockType.Yellow, x, y);
		case 4:
			return CreateShape(shapeType, BlockType.Purple, x, y);
		case 5:
			return CreateShape(shapeType, BlockType.White, x, y);
		case 6:
			return CreateShape(shapeType, BlockType.LightBlue, x, y);
		}
		return null;
	}


	/// <summary>
	/// Creates a shape.
	/// </summary>
	/// <returns>The shape.</returns>
	/// <param name="shapeType">Shape type.</param>
	/// <param name="blockType">Block type.</param>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	public Shape CreateShape(int shapeType, BlockType blockType, int x, int y)
	{
		// Returns null and spawns nothing if the rotation-0 bitmask conflicts at (x, y).
		if (!CanCreateShape(shapeType, x, y))	return null;

		Grid grid = gridManager.CurrentGrid;
		Vector3 position = grid.GetPosition(x, y);
		Transform shape = PoolManager.Pools["Shapes"].Spawn(shapePrefab.transform, position, grid.transform.rotation);
		Shape s = shape.GetComponent<Shape>();
		s.CreateBlocks(shapeType, blockType);
		shapes.Add(s);
		CreateGhostShape(s);
		
		return s;
	}


	public void CreateGhostShape(Shape shape)
	{
		// The preview sits at the shape's restCoord and is drawn with Ghost blocks.
		Vector3 position = shape.grid.GetPosition((int)shape.restCoord.x, (int)shape.restCoord.y);
		Transform go = PoolManager.Pools["Shapes"].Spawn(shapePrefab.transform, position, shape.grid.transform.rotation);
		GhostShape = go.GetComponent<Shape>();
		GhostShape.State = ShapeState.None;
		GhostShape.CreateBlocks(shape.type, BlockType.Ghost);
	}


	public void RemoveGhostShape()
	{
		if (GhostShape != null)
		{
			PoolManager.Pools["Shapes"].Despawn(GhostShape.transform);
		}
		GhostShape = null;
	}


	public void UpdateGhostShape(Shape shape)
	{
		// Does nothing while no ghost exists.
		if (GhostShape == null)	return;
		GhostShape.bitmask = shape.bitmask;
		GhostShape.PlaceBlocks();
		GhostShape.transform.position = shape.grid.GetPosition((int)shape.restCoord.x, (int)shape.restCoord.y);
		GhostShape.transform.rotation = shape.transform.rotation;
	}


	public bool CanCreateShape(int shapeIndex, int x, int y)
	{
		int[,] bitmask = shapeBitmask.GetBitmask(shapeIndex, 0);
		bool hasConflict = gridManager.CurrentGrid.CheckSlotConflicts(bitmask, x, y);
		return !hasConflict;
	}


	/// <summary>
	/// Pauses the current shape.
	/// </summary>
	public void PauseDrop()
	{
		if (CurrentShape != null)
		{
			CurrentShape.PauseDrop();
		}
	}


	/// <summary>
	/// Resumes the current shape.
	/// </summary>
	public void ResumeDrop()
	{
		if (CurrentShape != null)
		{
			CurrentShape.ResumeDrop();
		}
	}


	public void HandleShapeCreation()
	{
		if (gameplay.State != PlayState.PlayGame)	return;

		shapeTimer += Time.deltaTime;
		// A piece spawns only once the time gathered is strictly greater than the delay.
		if (shapeTimer <= gameplay.ShapeCreateDelay)	return;

		gridManager.State = GridState.Normal;
		shapeTimer = 0;

		int shape = isFirstShape ? GetFirstShape() : GetFromShapesQueue();

		int[,] bitmask = Singleton<ShapeBitmask>.Instance.GetBitmask(shape, 0);
		int leftBlockColumn = Singleton<ShapeBitmask>.Instance.GetLeftBlockColumn(bitmask);
		// This places the bitmask's leftmost filled column at grid column 4. For example,
		// leftBlockColumn 1 gives origin 3. If leftBlockColumn is above 4, the origin is 0.
		int x = 4;
		if (x < leftBlockColumn)
			x = leftBlockColumn;

		// Checked at the origin the shape is created at.
		if (CanCreateShape(shape, x - leftBlockColumn, 22))
		{
			gridManager.DoRotation = true;
			CurrentShape = CreatePredefinedShape(shape, x - leftBlockColumn, 22);
		}
		else
		{
			Debug.Log("Unable to create new shape due to conflict");
			// A new piece that cannot fit in the spawn rows ends the game.
			gameplay.State = PlayState.EndGame;
			// GameOver
		}
	}
}
