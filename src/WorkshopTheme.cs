using CreativeSpore.SuperTilemapEditor;
using UnityEngine;

/// <summary>
/// The look of a workshop stage in one world: its tileset and the tile or brush ids of floor,
/// walls and corners. minimumStageToUnlock is the stage number the player sees in that world.
/// </summary>
public class WorkshopTheme : ScriptableObject
{
    public LocationManager.World world;
    public Tileset tileset;
    public int minimumStageToUnlock;

    public int tileIdFloorLight;
    public int tileIdFloorDark;
    public bool lightFloorIsBrush;
    public bool darkFloorIsBrush;
    public int brushIdWallTop;
    public int brushIdWallCenter;
    public int brushIdInvisibleWall;
    public int tileIdCorner;
    public bool cornerIsBrush;
    public int tileIdCornerTop;
    public bool cornerTopIsBrush;
    public int tileIdWallSidesEnd;
    public bool wallSidesIsBrush;
    public int tileIdWallCenterEnd;
    public bool wallCenterIsBrush;
    /// <summary>Light top, light, dark top, dark (see WorkshopStage.GetFloorId).</summary>
    public int[] tilesIdfloorDetail = new int[4];

    /// <summary>
    /// The same stage as a stage id: the first world numbers its stages after its three tutorial
    /// stages (id 3 shows as 1), the others show id + 1.
    /// </summary>
    public int MinimumStageToUnlockFixed
    {
        get { return world == LocationManager.World.Forest ? minimumStageToUnlock + 2 : minimumStageToUnlock - 1; }
    }
}
