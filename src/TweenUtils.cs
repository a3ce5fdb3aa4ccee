using DG.Tweening;

public static class TweenUtils
{
    /// <summary>
    /// Kills the tween if there is one, completing it first when asked, and clears the reference.
    /// </summary>
    public static void KillAndNull(ref Tween tween, bool complete)
    {
        if (tween != null)
        {
            tween.Kill(complete);
            tween = null;
        }
    }
}
