/*
 * Pooled block that belongs to a Shape. It records its bitmask cell, grid slot and state, and
 * plays the boost, clear and drop effects. Disappear and DropFromRest start iTween animations.
 * When each finishes, iTween sends its oncomplete message to this object, and the handler
 * decrements GridManager's numClearingBlocks or numDroppingBlocks. Code that raises those counters
 * depends on every animation it starts running to completion.
 */
using UnityEngine;
using PathologicalGames;

public class Block : MonoBehaviour
{
    private Gameplay gameplay;
    private GridManager gridManager;

	public BlockData Data;

    private ParticleSystem boostParticle;

    private void Awake()
    {
        gameplay = Gameplay.Instance;
        gridManager = GridManager.Instance;
    }

    /// <summary>
    /// Runs when the pool hands this block out again. It stops any tween left from the previous use
    /// and sets slotCoord to (-1,-1), so no slot from that use carries over.
    /// </summary>
    private void OnSpawned()
    {
        iTween.Stop(gameObject);
        Data.slotCoord = new Vector2(-1.0f, -1.0f);
        Data.State = BlockState.Normal;
    }

    private void OnDespawned()
    {
        ResetScale();
    }

    /// <summary>
    /// parentShape may be null. In that case the block keeps its current parent and blockType and
    /// only takes the new bitmask cell. blockType has to be set before ResetScale, because the
    /// ghost scale depends on it.
    /// </summary>
    public void Initialise(Shape parentShape, int bitmaskX, int bitmaskY)
    {
        Data.Shape = parentShape;
        if (Data.Shape != null)
        {
            Data.Shape = parentShape;
            transform.parent = Data.Shape.transform;
            Data.blockType = Data.Shape.blockType;
        }
        Data.bx = bitmaskX;
        Data.by = bitmaskY;

        IsMarkedForClearance = false;
        ResetScale();
    }

    private void ResetScale()
    {
        // To avoid problems with z-fighting between ghost and normal blocks
        // we make the ghost block smaller
        float scale = (Data.blockType == BlockType.Ghost) ? 19.5f : 20;
        // Normal blocks get a uniform scale of 20 and ghost blocks 19.5.
        transform.localScale = new Vector3(scale, scale, scale);
    }

    public void UpdateBitmaskCoord(int bitmaskX, int bitmaskY)
    {
        Data.bx = bitmaskX;
        Data.by = bitmaskY;
    }

    public void SetBitmaskSlot(int value)
    {
        if (Data.Shape != null)
        {
            // Writes value into the parent shape's bitmask at this block's (bx, by). A block with
            // no shape changes nothing.
            Data.Shape.bitmask[Data.bx, Data.by] = value;
        }
    }

    public void ApplyBoostEffect()
    {
        // The prefab name comes from the world number; for example, worldNo 0 gives
        // "BoostSparkle_01".
        Transform trans = PoolManager.Pools["Particles"].prefabs["BoostSparkle_0" + (gameplay.worldNo + 1)];
        boostParticle = PoolManager.Pools["Particles"].Spawn(trans.GetComponent<ParticleSystem>(), transform.position, transform.rotation);
        // Parented so the sparkle moves with the falling block.
        boostParticle.transform.parent = transform;
    }

    public void ApplyBoostLandEffect()
    {
        iTween.PunchScale(gameObject, iTween.Hash(
            "amount", new Vector3(5.5f, 5.5f, 5.5f),
            "time", 0.5f));

        if (boostParticle != null)
        {
            // Unparents the sparkle so it stays where the block landed instead of following the
            // block.
            boostParticle.transform.parent = null;
        }
    }

    public void Disappear(int generateParticle)
    {
        // The burst is spawned only when generateParticle is 0; any other value skips it.
        if (generateParticle == 0)
        {
            Transform trans = PoolManager.Pools["Particles"].prefabs["BlockDisappear_0" + (gameplay.worldNo + 1)];
            PoolManager.Pools["Particles"].Spawn(trans.GetComponent<ParticleSystem>(), transform.position, transform.rotation);
        }

		// Scale up over the blocks primary axis
		iTween.ScaleTo(gameObject, iTween.Hash(
            "name", "scaleBlock",
			"scale", new Vector3(5.0f, 5.0f, 5.0f),
			"time", 0.05f,
			"oncomplete", "OnFinishedScale",
			"easetype", iTween.EaseType.easeOutCubic));
    }

    public void DropFromRest(float dropAmount)
    {
        iTween.MoveBy(gameObject, iTween.Hash(
            "amount", new Vector3(0.0f, -dropAmount, 0.0f),
            "time", 0.2f,
            "oncomplete", "OnFinishedDropFromRest",
            "easetype", iTween.EaseType.easeInCubic));

        // Both the tween and this state are set here. OnFinishedDropFromRest returns the state to
        // Normal and decrements numDroppingBlocks.
        Data.State = BlockState.DroppingFromRest;
    }

    // Safety mechanism : Blocks that are above the top row won't be tracked by AI as it complicates things
    // too much and playing it extra safe
    public bool IsAboveTopRow
    {
        get
        {
            // slotCoord.y is truncated to an int before it is compared with the top row.
            return (int)Data.slotCoord.y > Grid.TopRow; 
        }
    }

    public bool IsDroppingFromRest
    {
        get
        {
            return Data.State == BlockState.DroppingFromRest;
        }
    }

    private void OnFinishedScale()
    {
		if (Data.Shape != null)
		{
			// A block inside a shape goes back through the shape's RemoveBlock; a loose block is
			// returned to the "Blocks" pool directly.
			Data.Shape.RemoveBlock(this);
		}
		else
		{
			PoolManager.Pools["Blocks"].Despawn(transform);
		}
		// Runs on either path, so GridManager's count of clearing blocks reaches zero once every
		// disappearing block has finished.
		gridManager.numClearingBlocks--;
    }

    private void OnFinishedDropFromRest()
    {
        Data.State = BlockState.Normal;
        gridManager.numDroppingBlocks--;
    }

    public bool IsMarkedForClearance { get; set; }

    /// <summary>
    /// BlockData is a struct held in a field, so Data.x = ... changes this block's own copy, while
    /// reading block.Data into a local gives a separate copy.
    /// </summary>
    public struct BlockData
    {
        public Vector2 slotCoord;
        public BlockType blockType;
        public int bx;
        public int by;
        public BlockState State { get; set; }
        public Shape Shape { get; set; }
    }
}
