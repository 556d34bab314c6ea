/// <summary>
/// The room with the world's treasure; its one door leads on.
/// </summary>
public class TreasureRoom : Stage
{
    public Door door;

    public override void Load()
    {
        base.Load();
        door = doors.Count > 0 ? doors[0] : null;
    }
}
