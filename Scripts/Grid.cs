using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;


/// <summary>
/// One face of the playing area: a 10 x 25 array of block slots; edge columns are shared with the
/// neighbouring grids.
/// </summary>
public class Grid : MonoBehaviour
{
		// The GridManager should use this script to update the position of the grid.
		// That way, blocks firing off should stay with the grid to complete the correct row,
		// and the grid sits around the player to smoothly transition through the grids.

		// A grid is an array of slots
		// blocks last in grid should be removed at end of game
		// ASSUMPTION: each grid has same number of total slots across.. 

		// constants defining size of a slot and number of total slots across and down
		public const int MaxSlotsX = 10;
		public const int MaxSlotsY = 25;
		public const float SlotSize = 0.2f;
		public const int StartX = 4;
		public const int StartY = 22;
		/// <summary>
		/// Spawn row 22 lies above TopRow 17, leaving room for a new shape above the top row.
		/// </summary>
		public const int TopRow = 17;

		// constants for clearing rows
		public const float SlotClearInterval = 0.004f;
		private GridManager gridManager;

		public int gridNo; // index
		public List<int> CompletedRows { get; private set; }
		public Block[,] slot;

		void Awake()
		{
				gridManager = MonoSingleton<GridManager>.Instance;
				slot = new Block[MaxSlotsX, MaxSlotsY];
				gridNo = -1; // invalid grid
				CompletedRows = new List<int> ();
		}

		public void Reset(int gNo)
		{
				CompletedRows.Clear();
				gridNo = gNo;

				for (int y = 0; y < MaxSlotsY; y++)
				{
						for (int x = 0; x < MaxSlotsX; x++)
						{
								slot[x, y] = null;
						}
				}

				// Despawns every pooled block, not only this grid's, so all grids are emptied
				// together.
				PoolManager.Pools ["Blocks"].DespawnAll ();
		}

		//---------------------------------------------------------------------
		// Save method places all cells into a format that can be stored
		//---------------------------------------------------------------------
		public SavedGrid SaveGrid()
		{
				SavedGrid tmpGrid;
				tmpGrid.height = MaxSlotsY;
				tmpGrid.width = MaxSlotsX;
				// Stored row by row: index = y * MaxSlotsX + x.
				tmpGrid.blocks = new int[MaxSlotsX * MaxSlotsY];
				for (int y = 0; y < MaxSlotsY; y++)
				{
						for (int x = 0; x < MaxSlotsX; x++)
						{
								// Blocks of the shape still in play are saved as empty, so only
								// settled blocks persist.
								if (slot[x, y] != null && slot[x, y].Data.Shape != MonoSingleton<ShapeManager>.Instance.CurrentShape) // NOT(GHOST)
								{
										tmpGrid.blocks[y * tmpGrid.width + x] = (int)slot[x, y].Data.blockType;
								}
								else
								{
										// MaxSlotsX (10) marks an empty slot; LoadGrid uses the
										// same value, so no block type may equal 10.
										tmpGrid.blocks[y * tmpGrid.width + x] = (MaxSlotsX); // no blocks
								}
						}
				}

				return (tmpGrid);
		}

		//---------------------------------------------------------------------
		// This method parses the save, creates blocks for the valid ones because
		// it finds them from the pool, then places in the grid at the right position
		//
		//---------------------------------------------------------------------
		public void LoadGrid(SavedGrid inGrid)
		{
				for (int y = 0; y < MaxSlotsY && y < inGrid.height; y++)
				{
						// The width - 1 bound skips the last column; SetSlot on column 0 also
						// fills this slot in the left-hand grid.
						for (int x = 0; x < MaxSlotsX && x < inGrid.width- 1; x++)
						{
								if (inGrid.blocks[y * inGrid.width + x] != MaxSlotsX)
								{
										BlockType tmpType = (BlockType)inGrid.blocks[y * inGrid.width + x]; // cast int to type
										GameObject blockPrefab = MonoSingleton<ShapeManager>.Instance.GetBlockPrefab((int) tmpType);
										if (blockPrefab == null)
										{
												Debug.LogError("Invalid block type " + tmpType);
												// Stops at the first unknown type; blocks already
												// placed stay in the grid.
												return;
										}
										Transform block = PoolManager.Pools ["Blocks"].Spawn (blockPrefab.transform);
										Block newBlock = block.GetComponent<Block> ();

										newBlock.transform.parent = transform;
										newBlock.transform.position = GetPosition(x,y);
										// add a block to it
										newBlock.Initialise (null, 0, 0);

										// block type is initiliased to default -- reset here
										newBlock.Data.blockType = tmpType; // set type to correct thing
										SetSlot (newBlock, x, y);
								}
						}
				}
		}

		public bool IsValidSlot(int x, int y)
		{
				if (x >= 0 && x < MaxSlotsX && y >= 0 && y < MaxSlotsY)
				{
						return true;
				}

				return false;
		}

		public bool IsRowComplete(int y)
		{
				for (int x = 0; x < MaxSlotsX; x++)
				{
						if (slot[x, y] == null)
						{
								return false;
						}
				}

				return true;
		}

		public void EmptySlot(int x, int y)
		{
				SetSlot(null, x, y);
		}
	
		public void SetSlot(Block block, int x, int y)
		{
				if (IsValidSlot(x, y))
				{
						slot[x, y] = block;

						// block wraps
						if (x == (MaxSlotsX-1))
						{
								Grid grid = gridManager.GetGrid(this, GridDirection.Right);
								grid.slot[0, y] = block;
						}
						else if (x == 0)
						{
								Grid grid = gridManager.GetGrid(this, GridDirection.Left);
								grid.slot[MaxSlotsX-1, y] = block;
						}

						if (block != null)
						{
								block.Data.slotCoord.x = x;
								block.Data.slotCoord.y = y;
						}
				}
		}

		public Block GetSlot(int x, int y)
		{
				if (IsValidSlot(x, y))
				{
						return slot[x, y];
				}

				return null;
		}

		public bool IsSlotEmpty(int x, int y)
		{
				if (IsValidSlot(x, y))
				{
						return slot[x, y] == null;
				}

				// Off-grid coordinates count as occupied, so shapes collide with the borders.
				return false;
		}

		public bool IsSlotOccupied(int x, int y)
		{
				return !IsSlotEmpty(x, y);
		}

		public Vector2 GetSlotCoord(Vector3 pos)
		{
				Vector3 localPos = transform.InverseTransformPoint(pos);
				
				Vector2 v;
				// Truncation toward zero, e.g. local x 0.45 with slot size 0.2 gives column 2.
				v.x = (int)(localPos.x / SlotSize);
				v.y = (int)(localPos.y / SlotSize);

				return v;
		}

		//---------------------------------------------------------------------
		// determine position in grid 
		//
		//---------------------------------------------------------------------
		public Vector3 GetLocalPosition(int x, int y)
		{
				Vector3 tmp = Vector3.zero;
				// Returns the slot centre; slot (0,0) lies at (0.1, 0.1).
				tmp.x = (x + 0.5f) * SlotSize;
				tmp.y = (y + 0.5f) * SlotSize;
				// The small z offset keeps blocks just off the grid plane.
				tmp.z = 0.1f;
				return tmp;
		}
	
		public Vector3 GetPosition(int x, int y)
		{
				return transform.TransformPoint(GetLocalPosition(x, y));
		}


		//---------------------------------------------------------------------
		// Used by the shape to work out where it is going to rest
		//
		// parameters:
		// -xPos, yPos - current location of the shape
		// -mask - actual contents of the shape
		//---------------------------------------------------------------------
		public bool CheckSlotConflicts(int[,] mask, int xPos, int yPos)
		{
				// examine masked region for conflicts
				for (int i = 0; i < 4; i++)
				{
						for (int j = 0; j < 4; j++)
						{
								int x = xPos + j;
								// Mask row i lies i slots below yPos, so yPos is the shape's top
								// row.
								int y = yPos - i;

								if (mask[i, j] == 1 && !IsSlotEmpty(x, y))
								{
										return true;
								}
						}
				}

				return false;
		}
	
		//---------------------------------------------------------------------
		// Used by the shape to work out where it is going to rest
		//
		// parameters:
		// -xPos, yPos - current location of the shape
		// -mask - actual contents of the shape
		//---------------------------------------------------------------------
		public Vector2 GetRestingCoord(int[,] mask, int xPos, int yPos)
		{
				List<int> list = new List<int>();

				// scan up from the bottom row and note every conflicting position
				for (int y = 0; y < yPos; y++)
				{
						bool conflict = CheckSlotConflicts(mask, xPos, y);
						if (conflict)
						{
								list.Add(y);
						}
				}
				Vector2 v; // coord of the resting pos
				v.x = xPos;
				v.y = (list.Count > 0) ? (list[list.Count - 1] + 1) : 0;

				return v;
		}

		public void UpdateSlot(Block block, SlotState state)
		{
				if (block == null)
				{
						throw new System.NullReferenceException("Block is null");
				}
	
				int x = (int)block.Data.slotCoord.x;
				int y = (int)block.Data.slotCoord.y;

				if (IsValidSlot(x, y))
				{
						// Through SetSlot, so the shared edge slot in the neighbouring grid agrees.
						SetSlot((state == SlotState.Empty) ? null : block, x, y);
				}
		}
		

		//---------------------------------------------------------------------
		// Row control
		//---------------------------------------------------------------------
		public int CheckForCompletedRows(int startY, int endY)
		{
				CompletedRows.Clear();
				// Resets the shared counter that ClearRow increments per marked block.
				gridManager.numClearingBlocks = 0;

				for (int y = startY; y <= endY; y++)
				{
						if (IsRowComplete(y))
						{
								CompletedRows.Add(y);
						}
				}

				return CompletedRows.Count;
		}

		public void ClearCompletedRows()
		{
				foreach (int row in CompletedRows)
				{
						StartCoroutine(ClearRow(row));
				}
		}

		private IEnumerator ClearRow(int y)
		{
				for (int x = 0; x < MaxSlotsX; x++)
				{
						Block block = slot[x, y];
						
						// Every slot in a completed row must be filled; a block shared across the
						// corner is counted only once.
						if(!block.IsMarkedForClearance)
						{
								block.IsMarkedForClearance = true;
								gridManager.numClearingBlocks++;
						}
				}

				int halfSlotX = MaxSlotsX / 2;
				int[] xval = new int[2];

				for (int x = 0; x < halfSlotX; x++)
				{
						// positions of interest
						xval[0] = halfSlotX - x - 1;
						xval[1] = halfSlotX + x;

						for (int i = 0; i < xval.Length; i++)
						{
								// slot occupied, block is valid
								if (IsSlotOccupied(xval[i], y))
								{
										Block block = slot[xval[i], y];
										// With one completed row all blocks use variant 0; with
										// more, the variant alternates each step.
										block.Disappear(CompletedRows.Count == 1 ? 0 : (x % 2));
										EmptySlot(xval[i], y);
								}
						}
						
						// common "score increment" position for tutorial
						Vector3 tutorialIncPos = GetLocalPosition(halfSlotX, y);
						tutorialIncPos.z -= 0.15f;
						gridManager.ScoreIncPos = transform.TransformPoint(tutorialIncPos);
						
						// Yields one short wait per pair of columns, so clearing takes five
						// intervals.
						yield return new WaitForSeconds(SlotClearInterval);
				}
				
		}

		public void DropRow(int y, int numRows)
		{
				float dist = numRows * SlotSize;
			
				for (int x = 0; x < MaxSlotsX; x++)
				{
						if (IsSlotOccupied(x, y))
						{
								Block block = slot[x, y];

								// Blocks already mid-drop are skipped so they are not moved twice.
								if (!block.IsDroppingFromRest)
								{
										block.DropFromRest(dist);
										EmptySlot(x, y);
										// Assumes y - numRows is valid; SetSlot does nothing
										// off-grid, which would leave the block unslotted.
										SetSlot(block, x, y - numRows);
										gridManager.numDroppingBlocks++;
								}
						}
				}
		}
}
