/// <summary>
/// Any class that represents a game UI screen should implement this interface.
/// </summary>
public interface IScreen
{
    /// <summary>
    /// Delay is optional; omitting it passes 0, meaning no wait.
    /// </summary>
    void Show(float delay = 0);
    void Hide();

    void Back();
    void Confirm();
}
