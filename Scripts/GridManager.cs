using System;
using UnityEngine;

/// <summary>
/// Owns the four grids around the vessel, steps the row clear and drop states each frame, and turns
/// the player toward the grid the current shape leans to.
/// </summary>
public class GridManager : MonoSingleton<GridManager>
{
    private const float RotateLeftOffset = 0.6f; 
    private const float RotateRightOffset = 1.2f;
    private const float DropRowTimeOut = 0.5f;

    private ShapeManager shapeManager;
    private ShapeBitmask shapeBitmask;
    private Gameplay gameplay;
    public Player player;

    private Vector3 vesselStartPos;
    public float[] rotationPoints;
    public Grid[] grids;
    private float dropTimer;

    public bool DoRotation { get; set; }
    public GridState State { get; set; }
    public Grid CurrentGrid { get; private set; }

    public int CompletedRows { get; private set; }
    public int numClearingBlocks;
    public int numDroppingBlocks;

    public Vector3 ScoreIncPos;

    void Awake()
    {
        shapeManager = ShapeManager.Instance;
        shapeBitmask = ShapeBitmask.Instance;
        gameplay = Gameplay.Instance;
        vesselStartPos = transform.position;
    }
	
    public void Reset()
    {
        transform.position = vesselStartPos;

        // Grid numbers follow array order, so GetGrid can use a grid number directly as an index.
        int gridNo = 0;
        foreach (Grid grid in grids)
        {
            grid.Reset(gridNo++);
        }

        CurrentGrid = grids[0];
        State = GridState.Dormant;

        numClearingBlocks = 0;
        numDroppingBlocks = 0;
        CompletedRows = 0;
        DoRotation = false;
    }

    // Grid no corresponds with index
    public Grid GetGrid(Grid currentGrid, GridDirection direction)
    {
        // Wraps at both ends: with four grids, Right from 3 gives 0 and Left from 0 gives 3. Any
        // other direction returns the same grid.
        int gridNo = currentGrid.gridNo;
        if (direction == GridDirection.Right)
        {
            gridNo++;
            if (gridNo >= grids.Length)
                gridNo = 0;
        }
        else if (direction == GridDirection.Left)
        {
            gridNo--;
            if (gridNo < 0)
                gridNo = grids.Length - 1;
        }

        return grids[gridNo];
    }

    public Grid SwitchToNextGrid(GridDirection direction)
    {
        CurrentGrid = GetGrid(CurrentGrid, direction);
        return CurrentGrid;
    }

    public void HandleGrids()
    {
        // Handle possible grid states
        switch (State)
        {
            case GridState.Dormant:
                break;

            case GridState.NextShape:
                shapeManager.HandleShapeCreation();
                break;

            case GridState.Normal:
                break;

            case GridState.ClearRows:
                StartClearRows();
                break;

            case GridState.ClearingRows:
                HandleClearingRows();
                break;

            case GridState.DropRows:
                StartDropRows();
                break;
            
            case GridState.DroppingRows:
                HandleDroppingRows();
                break;
        }

        // Runs whatever the state, so rotation requests are still serviced while rows clear or
        // drop.
        UpdateRotationAroundVessel();
    }

    public void DropVessel()
    {
        iTween.MoveTo(gameObject, iTween.Hash(
            "name", "dropVessel",
            "position", new Vector3(0.0f, 0.07f, 0.0f),
            "time", 2.0f,
            "oncompletetarget", gameObject,
            "oncomplete", "OnFinishedDrop",
            "easetype", iTween.EaseType.easeInOutCubic)
        );

        // Dropping has no case in HandleGrids, so the grids idle until the tween's OnFinishedDrop
        // sets EndDrop.
        State = GridState.Dropping;
    }

    // Calculate the intended direction the player wants to rotate around the Vessel based on the slot location
    // of the current shape being controller
    private void UpdateRotationAroundVessel()
    {
        Shape shape = shapeManager.CurrentShape;
        // One rotation per request: DoRotation is cleared once a rotation is issued, and requests
        // wait while the player is still moving.
        if (shape == null || !DoRotation || player.State == PlayerState.Moving)
            return;

        int rotationIdx = -1;

        // Get the position offset between the shape and the block of lava underneath the vessel
        Vector3 posOffset = shape.GetCentreBottomOffset(); 
        // Slot x times SlotSize gives the shape's offset along the grid, e.g. slot 2 with a 0.1 offset
        // gives 0.5, below RotateLeftOffset, so the left-hand point is chosen.
        float shapePos = (shape.slotCoord.x * Grid.SlotSize) + posOffset.x;

        // Work out both the direction the player wants to rotate as well as the next available rotation index
        // for the player
        switch (CurrentGrid.gridNo)
        {
            // Front facing grid
            case 0:
                if (shapePos < RotateLeftOffset)
                {
                    rotationIdx = 1;
                }
                else if (shapePos > RotateRightOffset)
                {
                    rotationIdx = 11;
                }
                else
                {
                    rotationIdx = 0;
                }
            break;

            // Right facing grid
            case 1:
                if (shapePos < RotateLeftOffset)
                {
                    rotationIdx = 10;
                }
                else if (shapePos > RotateRightOffset)
                {
                    rotationIdx = 8;
                }
                else
                {
                    rotationIdx = 9;
                }
                break;

            // Back facing grid
            case 3:
                if (shapePos < RotateLeftOffset)
                {
                    rotationIdx = 4;
                }
                else if (shapePos > RotateRightOffset)
                {
                    rotationIdx = 2;
                }
                else
                {
                    rotationIdx = 3;
                }
            break;

            // Left facing grid
            case 2:
                if (shapePos < RotateLeftOffset)
                {
                    rotationIdx = 7;
                }
                else if (shapePos > RotateRightOffset)
                {
                    rotationIdx = 5;
                }
                else
                {
                    rotationIdx = 6;
                }
            break;
        }

        // -1 remains only for a grid number outside 0 to 3; then nothing rotates and DoRotation
        // stays set.
        if (rotationIdx != -1)
        {
            player.RotateToAngle(rotationPoints[rotationIdx], 0.35f, iTween.EaseType.easeInOutSine);
            DoRotation = false;
        }
    }

    private void StartClearRows()
    {
        // Only the rows spanned by the last placed shape are checked, so it must be set before
        // ClearRows.
        if (shapeManager.LastShape == null)
            throw new NullReferenceException("Last dropped shape is null");

        int bottomRow = shapeBitmask.GetBottomBlockRow(shapeManager.LastShape.bitmask);
        // Bitmask rows count down from slotCoord.y: slot y 10 with the bottom block in bitmask row
        // 2 gives grid row 8.
        int bottomYPos = (int)shapeManager.LastShape.slotCoord.y - bottomRow;

        int topRow = shapeBitmask.GetTopBlockRow(shapeManager.LastShape.bitmask);
        int topYPos = (int)shapeManager.LastShape.slotCoord.y - topRow;

        CompletedRows = 0;
        
        // All grids are examined as each may contain a part of a full row to be removed
        foreach (Grid grid in grids)
        {
            CompletedRows += grid.CheckForCompletedRows(bottomYPos, topYPos);
        }
        
        if (CompletedRows > 0)
        {
            foreach (Grid grid in grids)
            {
                grid.ClearCompletedRows();
            }

			// CompletedRows is summed over all grids: 1 or 2 plays ClearRow, 3 or 4
			// ClearMultipleRows, 5 or more ClearHugeRows.
			if (CompletedRows > 4)
			{
				AudioController.Play("ClearHugeRows");
			}
			else if (CompletedRows > 2)
			{
				AudioController.Play("ClearMultipleRows");
			}
			else
			{
				AudioController.Play("ClearRow");
			}

			gameplay.UpdateRowsCompleted(CompletedRows);
	
            // Each block's disappear tween decrements numClearingBlocks; HandleClearingRows waits
            // for it to reach zero.
            State = GridState.ClearingRows;
        }
        else
        {
            State = GridState.NextShape;
        }
    }

    public void HandleClearingRows()
    {
        // Once all the completed rows have been dissapeared, start to move the 
        // remaining blocks in the grid down the vacant space
        if (numClearingBlocks <= 0)
            State = GridState.DropRows;
    }

    private void StartDropRows()
    {
        numDroppingBlocks = 0;

        foreach (Grid grid in grids)
        {
            if (grid.CompletedRows.Count == 0)
                continue;

            // numDrops is the number of completed rows at or below the band, and the walk takes
            // CompletedRows as ascending. E.g. completed rows 3 and 7: rows 3 to 7 drop by 1, rows
            // 7 to 24 drop by 2.
            int numDrops = 1;
            for (int i = 0; i < grid.CompletedRows.Count; i++)
            {
                int startPos = grid.CompletedRows[i];
                int endPos = (i + 1 < grid.CompletedRows.Count) ? grid.CompletedRows[i + 1] : 24;

                for (int pos = startPos; pos <= endPos; pos++)
                {
                    grid.DropRow(pos, numDrops);
                }

                numDrops++;
            }
        }

        // The timeout below is measured from here.
        dropTimer = 0.0f;
        State = GridState.DroppingRows;
    }

    private void HandleDroppingRows()
    {
        // End state if all blocks have finishing dropping, or we reached the timeout
        // (checking against number of rows is not enough as we need to wait for the blocks
        // to stop dropping not just make sure they're animating)
        dropTimer += Time.deltaTime;
        // The timeout lets play continue after 0.5 s even if the count never reaches zero.
        if (numDroppingBlocks <= 0 || dropTimer > DropRowTimeOut)
        {
            State = GridState.NextShape;
            numDroppingBlocks = 0;
        }
    }

    /// <summary>
    /// Called by name through iTween's oncomplete, so renaming it stops EndDrop being set.
    /// </summary>
    private void OnFinishedDrop()
    {
        State = GridState.EndDrop;
    }
}
