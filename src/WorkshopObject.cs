using UnityEngine;

/// <summary>
/// An entry of the workshop catalogue: what it is, the world that unlocks it, the prefab shown in
/// create mode and the tile (Objects tileset id) it becomes when the stage is played.
/// </summary>
[System.Serializable]
public class WorkshopObject
{
    public enum Category
    {
        Player,
        Villain,
        Puzzle,
        Decoration,
        Terrain
    }

    public enum Type
    {
        Object,
        FloorObject,
        EnemyWithDirection,
        EnemyWithPath,
        EnemyWithPathAndDirection,
        TerrainProp,
        TerrainFloorDetail
    }

    public int id;
    public Category category;
    public Type type;
    public LocationManager.World world;
    public int tileOrBrushId;
    public Sprite iconSprite;
    public WorkshopObjectPrefab prefab;

    /// <summary>Stands on the "Objects" layer (blocks the way), not on the floor.</summary>
    public bool IsAboveLayerType()
    {
        return type == Type.Object || type == Type.EnemyWithDirection || type == Type.EnemyWithPath || type == Type.EnemyWithPathAndDirection;
    }

    public bool IsUnlocked()
    {
        return WorkshopManager.Instance.IsWorkshopWorldUnlocked(world);
    }
}
