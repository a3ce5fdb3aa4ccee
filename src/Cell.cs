/// <summary>
/// A tile's place on the map grid.
/// </summary>
public struct CellCoord
{
    public int X;
    public int Y;

    public CellCoord(int x, int y)
    {
        X = x;
        Y = y;
    }
}

/// <summary>
/// One map tile: its image, where it is, and the reward it holds until collected.
/// </summary>
public class Cell
{
    public Cell(CellCoord coord, int tileId, QuestReward cellReward)
    {
        Coord = coord;
        TileId = tileId;
        CellReward = cellReward;
    }

    public CellCoord Coord { get; private set; }
    public int TileId { get; private set; }
    public QuestReward CellReward { get; private set; }
    public bool IsRewardCollected { get; private set; }

    public void MarkAsRewardCollected()
    {
        IsRewardCollected = true;
    }
}
