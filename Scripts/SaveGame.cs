/*
 * Save data serialised with Json.NET in opt-in mode, so only the [JsonProperty] fields are
 * written, including private ones. It holds four saved grids plus score, row counts, level and
 * world, all reached through getters and setters.
 */
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class SaveGame
{
    [JsonProperty]
    private SavedGrid[] grid;

    [JsonProperty]
    private int score;
    [JsonProperty]
    private int rowsCompleted;
    [JsonProperty]
    private int totalRowsCompleted;
    [JsonProperty]
    private int level;
    [JsonProperty]
    private int world;
    
    public SaveGame()
    {
        // Fixed at four grids, so every grid index passed in must be from 0 to 3.
        grid = new SavedGrid[4];
    }

    public void SetWorld(int inWorld)
    {
        world = inWorld;
    }

    public int GetWorld()
    {
        return world;
    }

    public void SetScore(int inScore)
    {
        score = inScore;
    }

    public int GetScore()
    {
        return score;
    }

    public void SetLevel(int inLevel)
    {
        level = inLevel;
    }

    public int GetLevel()
    {
        return level;
    }

    public void SetTotalRowsCompleted(int inTotalRowsCompleted)
    {
        totalRowsCompleted = inTotalRowsCompleted;
    }

    public int GetTotalRowsCompleted()
    {
        return totalRowsCompleted;
    }

    public void SetRowsCompleted(int inRowsCompleted)
    {
        rowsCompleted = inRowsCompleted;
    }

    public int GetRowsCompleted()
    {
        return rowsCompleted;
    }

    public void SetGrid(SavedGrid inGrid, int inIndex)
    {
        grid[inIndex] = inGrid;
    }

    public void SetGrid(int inIndex, int inHeight, int inWidth, int[] inBlocks)
    {
        // Sets fields on the existing element at inIndex rather than storing a new element.
        grid[inIndex].height = inHeight;
        grid[inIndex].width = inWidth;
        grid[inIndex].blocks = inBlocks;
    }

    public SavedGrid GetGrid(int inIndex)
    {
        return grid[inIndex];
    }
}
