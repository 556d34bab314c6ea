/// <summary>
/// Imported with "using static Define;" by ScreenInventory; holds nothing the code reads.
/// </summary>
public static class Define
{
}
