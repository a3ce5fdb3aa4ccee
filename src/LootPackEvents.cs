/*
 * Each hook method raises one matching C# event, forwarding animation timing to whatever
 * components subscribe.
 */
using System;
using UnityEngine;

/// <summary>
/// アニメーションのイベントとして呼び出される。
/// </summary>
public class LootPackEvents : MonoBehaviour
{
    /// <summary>
    /// The empty default handlers let the hooks invoke these events without null checks, even with
    /// no subscribers.
    /// </summary>
    public event Action FadeBegan = () => { };
    public event Action ItemEffectAppearance = () => { };
    public event Action ItemAppearance = () => { };
    private void OnFadeIcon()
    {
        FadeBegan();
    }

    public void OnItemEffectAppearance()
    {
        ItemEffectAppearance();
    }

    public void OnItemAppearance()
    {
        ItemAppearance();
    }
}
