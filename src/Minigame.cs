/// <summary>
/// Adds load, start and end hooks to a location for minigames.
/// </summary>
public abstract class Minigame : Location
{
	public abstract void LoadMinigame();

	public abstract void StartMinigame();

	public abstract void EndMinigame();

	protected Minigame()
	{
	}
}
