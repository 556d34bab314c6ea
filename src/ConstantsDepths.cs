/// <summary>
/// Sorting-order offsets inside a row (see Extensions.UpdateSpriteDepth).
/// </summary>
public static class ConstantsDepths
{
    public enum Enum
    {
        Particles_Below_Characters = 0,
        Junks = 2,
        Enemies = 3,
        Shadows = 9
    }
}
