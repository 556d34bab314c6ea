/// <summary>
/// A shop building of the town; its desk ("IP") opens the shop screen of its type.
/// </summary>
public class Store : Stage
{
    public enum StoreType
    {
        Clothes,
        Accessories,
        Mounts
    }
}
