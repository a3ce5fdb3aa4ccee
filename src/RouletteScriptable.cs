/*
 * The asset holds serialized data only. Its fields are filled in the editor and exposed through
 * getters, and nothing here changes them, so the asset is where a prefab is swapped or the spin's
 * timing tuned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The roulette wheel's asset: the prefabs RouletteController places and the spin's timing.
/// </summary>
public class RouletteScriptable : ScriptableObject
{
    [SerializeField]
    private Image prefabRouletteRewardLight;
    [SerializeField]
    private RewardPanel prefabRewardPanel;
    [SerializeField]
    private RouletteLamp prefabRouletteSegmentLamp;
    [SerializeField]
    private RouletteLamp prefabLamp;
    [SerializeField]
    private FlyingMoneyExplosion prefabFlyingMoneyExplosion;
    /// <summary>
    /// The Easing is created inline, so a new asset starts with the default timing instead of a
    /// null. The [Serializable] attribute on the nested class lets it be stored inside this asset.
    /// </summary>
    [SerializeField]
    private Easing rouletteEasing = new Easing();

    public Image PrefabRouletteRewardLight
    {
        get { return prefabRouletteRewardLight; }
    }

    public RewardPanel PrefabRewardPanel
    {
        get { return prefabRewardPanel; }
    }

    public RouletteLamp PrefabRouletteSegmentLamp
    {
        get { return prefabRouletteSegmentLamp; }
    }

    public RouletteLamp PrefabLamp
    {
        get { return prefabLamp; }
    }

    public FlyingMoneyExplosion PrefabFlyingMoneyExplosion
    {
        get { return prefabFlyingMoneyExplosion; }
    }

    public Easing RouletteEasing
    {
        get { return rouletteEasing; }
    }

    /// <summary>
    /// Seconds the spinning wheel takes to stop, then to swing back onto the result.
    /// </summary>
    [Serializable]
    public class Easing
    {
        /// <summary>
        /// These initializers only supply values for a new asset. An asset that is already saved
        /// keeps its own stored numbers.
        /// </summary>
        [SerializeField]
        private float timeStop = 3.5f;
        [SerializeField]
        private float timeBack = 0.5f;

        public float TimeStop
        {
            get { return timeStop; }
        }

        public float TimeBack
        {
            get { return timeBack; }
        }
    }
}
