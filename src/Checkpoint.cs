/// <summary>
/// The rest room between stretches of stages: a town portal and a door per side.
/// </summary>
public class Checkpoint : Stage
{
    public TownPortal townPortal;

    public override void Load()
    {
        base.Load();
        townPortal = GetComponentInChildren<TownPortal>(true);
    }
}
