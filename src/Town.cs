using UnityEngine;

/// <summary>
/// The hub: portal to the worlds, the buildings (each a location of its own) and the NPCs.
/// </summary>
public class Town : Stage
{
    public TownPortal townPortal;
    public Location buildingEntranceClothesStore;
    public Location buildingEntranceAccessories;
    public Location buildingEntranceHouse;
    public NpcTimeAttack npcTimeAttack;
    public NpcWorkshop npcWorkshop;
    public Transform clothesStore;

    public override void Load()
    {
        base.Load();
        townPortal = GetComponentInChildren<TownPortal>(true);
    }
}
