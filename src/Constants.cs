/// <summary>
/// Tile ids of the grid layers, for switch labels.
/// </summary>
public static class Constants
{
    public const string P = "P";
    public const string E = "E";
    public const string DP = "DP";
    public const string IW = "IW";
    public const string FT = "FT";
}
