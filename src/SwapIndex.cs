/// <summary>
/// Index of a swappable colour; ColorSwapTool.ClearColor takes it.
/// </summary>
public enum SwapIndex
{
}
