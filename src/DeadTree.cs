/// <summary>
/// The dead tree beside the intro's red portal ("IP"): walked into, it falls on the portal and
/// the cutscene destroys it (once).
/// </summary>
public class DeadTree : InteractableProp
{
    public IntroCutscene introCutscene;

    public override void Hit()
    {
        if (introCutscene == null || introCutscene.redPortal.destroyed)
            return;
        introCutscene.StartCoroutine(introCutscene.OnDestroyTree());
    }
}
