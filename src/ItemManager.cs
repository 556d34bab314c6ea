/*
 * Spawns collectible drops (coins, gems, hearts) into the current location, parents them under its
 * collectibles object, registers each at a grid index with LocationManager and starts its drop
 * animation. Instance finds the component lazily, and Awake sets it and builds coin pools.
 * DropCoins packs bronze into silver in fives and spreads coins over nearby empty tiles;
 * DropItemRandomPosition does the same for any ItemType, and DropItem sends one item toward a
 * given target. GetItemToSpawn maps an ItemType to its prefab.
 */
using UnityEngine;
using DG.Tweening;

public class ItemManager : MonoBehaviour {

    public enum ItemType { Coin, Gem, Heart };
    /// <summary>
    /// The (int) casts index coinsPrefabs and coinsPrefabsDiffuse with these values, so both arrays
    /// must follow this order.
    /// </summary>
    public enum CoinType { Bronze, Silver, Gold, Blue, Rainbow };

    public ItemDropCoin[] coinsPrefabs;
    public ItemDropCoin[] coinsPrefabsDiffuse;
    public ItemDropGem gemPrefab;
    public ItemDropGem gemPrefabDiffuse;
    public ItemDropHeart heartPrefab;

    static ItemManager instance;
    /// <summary>
    /// Falls back to a scene search when Awake hasn't run yet; later calls return the cached
    /// reference.
    /// </summary>
    public static ItemManager Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<ItemManager>();
                return instance;
            } else {
                return instance;
            }
        }
    }

    private void Awake() {
        instance = this;

        // Each regular coin prefab gets a pool of 8; the diffuse, gem and heart prefabs are not
        // pooled here.
        for (int i = 0; i < coinsPrefabs.Length; i++) {
            coinsPrefabs[i].CreatePool(8);
        }
    }
    
    /// <summary>
    /// Always drops a regular bronze coin; collectNow picks CollectNow over the normal Drop.
    /// </summary>
    public void DropCoin(Vector2 pos, int[] indexPosition, bool collectNow = false) {
        ItemDrop itemDrop = coinsPrefabs[0].Spawn(pos);
        itemDrop.transform.parent = LocationManager.Instance.currentLocation.collectiblesParent;

        LocationManager.Instance.AddItem(indexPosition, itemDrop.transform);

        if (collectNow) {
            itemDrop.CollectNow(indexPosition);
        } else {
            itemDrop.Drop(indexPosition);
        }
    }

    public void DropCoins(CoinType coinType, Vector2 currentPos, int[] currentPosIndex, int qty = 3, int distance = 1, bool isDiffuse = false) {
        // No coins are dropped in time-attack or workshop stages.
        if (LocationManager.Instance.currentLocation.type == Location.Type.TimeAttackStage
        || LocationManager.Instance.currentLocation.type == Location.Type.WorkshopStage
        || LocationManager.Instance.currentLocation.type == Location.Type.WorkshopStageCreate)
            return;

        //Up the coins type to silver if five or more
        if (coinType == ItemManager.CoinType.Bronze && qty >= 5) {
            coinType = ItemManager.CoinType.Silver;

            // Example: 13 bronze gives left = 3, dropped as bronze by the recursive call, and qty
            // = 2 silver; the recursion has qty under 5, so it goes no deeper.
            var left = qty % 5;

            qty = qty / 5;

            if (left > 0) {
                DropCoins(CoinType.Bronze, currentPos, currentPosIndex, left, distance, isDiffuse);
            }
        }

        var i = 0;

        var emptyTiles = LocationManager.Instance.GetNeighborhoodEmptyTiles(currentPosIndex, distance);

        // Drops at most qty coins, one per empty tile, and fewer when fewer tiles are returned;
        // with qty 0 the break is never reached, so every returned tile gets a coin.
        foreach (int[] index in emptyTiles) {
            ItemDrop itemDrop = isDiffuse ? coinsPrefabsDiffuse[(int)coinType].Spawn(currentPos) : coinsPrefabs[(int)coinType].Spawn(currentPos);
            itemDrop.transform.parent = LocationManager.Instance.currentLocation.collectiblesParent;

            LocationManager.Instance.AddItem(index, itemDrop.transform);
            itemDrop.Set(index);

            // The terms reduce to (index[0] + 0.5, -index[1] + 0.5), the centre of the target tile
            // with y negated: index (4,2) lands at (4.5, -1.5).
            itemDrop.AnimateDrop(new Vector2(currentPosIndex[0] + 0.5f + (index[0] - currentPosIndex[0]), -currentPosIndex[1] + 0.5f + (currentPosIndex[1] - index[1])));

            i++;

            if (i == qty)
                break;
        }
    }

    public void DropItemRandomPosition(ItemType itemType, Vector2 spawnPos, int[] currentPosIndex, int qty = 3, int distance = 1, bool isDiffuse = false) {
        // Unlike DropCoins, qty 0 returns here before any tile is filled.
        if (qty == 0) return;

        var i = 0;

        var emptyTiles = LocationManager.Instance.GetNeighborhoodEmptyTiles(currentPosIndex, distance);

        foreach (int[] index in emptyTiles) {
            ItemDrop itemDrop = GetItemToSpawn(itemType, isDiffuse).Spawn(spawnPos);
            itemDrop.transform.parent = LocationManager.Instance.currentLocation.collectiblesParent;

            LocationManager.Instance.AddItem(index, itemDrop.transform);
            itemDrop.Set(index);

            // The target is spawnPos moved by the tile offset, with grid y flipped to world y.
            itemDrop.AnimateDrop(new Vector2(spawnPos.x + (index[0] - currentPosIndex[0]), spawnPos.y + (currentPosIndex[1] - index[1])));


            i++;

            if (i == qty)
                break;
        }
    }

    /// <summary>
    /// Coin breaks out of the switch to the final return, so coins are always the bronze regular
    /// prefab whatever isDiffuse is.
    /// </summary>
    public ItemDrop GetItemToSpawn(ItemType itemType, bool isDiffuse = false) {
        switch (itemType) {
            case ItemType.Coin:
                break;
            case ItemType.Gem:
                return isDiffuse ? gemPrefabDiffuse : gemPrefab;
            case ItemType.Heart:
                return heartPrefab;
            default:
                return coinsPrefabs[0];
        }

        return coinsPrefabs[0];
    }
    
    public void DropItem(ItemType itemType, Vector2 spawnPos, Vector2 targetPos, int[] indexPosition) {
        DropItem(GetItemToSpawn(itemType), spawnPos, targetPos, indexPosition);
    }

    public void DropItem(ItemDrop item, Vector2 spawnPos, Vector2 targetPos, int[] indexPosition) {
        ItemDrop itemDrop = item.Spawn(spawnPos);
        itemDrop.transform.parent = LocationManager.Instance.currentLocation.collectiblesParent;

        LocationManager.Instance.AddItem(indexPosition, itemDrop.transform);
        itemDrop.Set(indexPosition);
        // The drop animation gets (0,0), then a 0.5 s local move carries the item to targetPos
        // inside collectiblesParent.
        itemDrop.AnimateDrop(default(Vector2));
        
        itemDrop.transform.DOLocalMove(targetPos, 0.5f);
    }

    //Random
    public int RandomCoinDropValue { get => Random.Range(0, 10) >= 6 ? 1 : 2;}

    /// <summary>
    /// Pairs a coin type with a quantity, which defaults to 1.
    /// </summary>
    public struct CoinTypePack {

        public CoinType coinType;
        public int qty;


        public CoinTypePack(CoinType coinType, int qty = 1) {
            this.coinType = coinType;
            this.qty = qty;
        }
    }
}
