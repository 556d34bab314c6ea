using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One grid cell of a location: the floor, the object above it, a collectible, an animated prop
/// and the projectiles passing through it. A new cell has floor and nothing above it: both "F".
/// </summary>
public class TileInfo
{
    public struct Data
    {
        public string id;
        public Transform transform;

        public Data(string id, Transform transform = null)
        {
            this.id = id;
            this.transform = transform;
        }
    }

    public Data floorTile;
    public Data aboveFloorTile;
    public Data collectible;
    public Data animatedProps;
    public List<Data> projectiles = new List<Data>();

    public TileInfo(string floorId)
    {
        floorTile = new Data(floorId);
        aboveFloorTile = new Data(floorId);
    }
}
