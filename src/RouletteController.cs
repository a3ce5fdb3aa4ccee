/*
 * Builds and drives a reward wheel. CreateRewards spreads the given rewards evenly around a circle
 * inside a rotating holder and sets up an empty center slot. CreateLamps builds twelve
 * segment-divider lamps, a ring of 24 small lamps and the lighting controller. SetRotation
 * normalizes and applies the wheel angle and raises RotationChanged; GetCurrentSegment maps that
 * angle to a segment index, which PlaceCentralReward uses to copy the matching reward into the
 * center. GiveCentralReward then gives a clone of it, animates it flying and empties the center
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Roulette
{
    public enum Direction
    {
        Clockwise = -1,
        CounterClockwise = 1
    }

    public enum Brightness
    {
        Off = 0,
        Full = 1
    }

    public enum Lighting
    {
        None = 0, // Off
        Initial = 1, // first time enter screen
        Rotate = 2, // wheel rotates
        Reward = 3, // after paying - parts of the wheel blink and sound effect
        RewardInitial = 4, // get reward
    }
}

public class RouletteController : MonoBehaviour
{
    /// <summary>
    /// The segment index math in GetCurrentSegment uses these fixed values (12 segments of 30
    /// degrees), not the number of rewards.
    /// </summary>
    public const int SegmentsCount = 12;
    public const float AnglePerSegment = 30f;
    public const float DefaultRotation = 15f;
    public const float PictureAngleOffsetSectors = 1f;
    public const float SegmentLightShowTime = 0.5f;
    public const float SegmentLightAfterShowTime = 0.3f;
    public const float GlowWinShowTime = 0.16666667f;
    public const float SegmentLightHideTime = SegmentLightShowTime; // 0.5f;
    public const int CountSmallLamps = 24;
    private const float RewardsRadius = 85f;
    private const float LampsRadius = 125f;

    [SerializeField]
    private RouletteScriptable assetScriptable;
    [SerializeField]
    private RectTransform holderSegments; // segments of roulette with rewards
    [SerializeField]
    private RectTransform holderLamps; // lamps among rewards
    [SerializeField]
    private RectTransform holderCenterReward;
    [SerializeField]
    private RectTransform holderSegmentLamps; // lamps splitting segments
    [SerializeField]
    private Image segmentsBg;
    [SerializeField]
    private Image glowWin; // light in the segment where reward is located, blinked when rewards was received

    private RewardPanel centerRewardPanel;
    private JumpingAnimation centerRewardJumping;

    public event Action RotationChanged = () => { };
    public event Action CentralRewardPlacedAnimation = () => { };

    public float SegmentsRotation { get; private set; }
    public List<QuestReward> Rewards { get; private set; }
    public QuestReward CenterReward { get; private set; }
    /// <summary>
    /// True after PlaceCentralReward until ClearCentralReward runs, which GiveCentralReward
    /// triggers.
    /// </summary>
    public bool ReadyToClaim { get; private set; }
    public Image SegmentsBg
    {
        get { return segmentsBg; }
    }
    public List<RouletteLamp> Lamps { get; private set; }
    public List<RouletteLamp> SegmentsLamps { get; private set; }
    public RouletteLightingController Lighting
    {
        get; private set;
    }

    public RouletteScriptable AssetScriptable
    {
        get { return assetScriptable; }
    }

    private void Awake()
    {
        // Removes any children left in these holders before anything is built; holderLamps is
        // cleared later by CreateLamps.
        ClearChilds(holderCenterReward);
        ClearChilds(holderSegments);
        ClearChilds(holderSegmentLamps);
        glowWin.SetAlpha(0);
    }

    private void DestroyObject(GameObject obj)
    {
        // Deactivated first because Destroy only takes effect at the end of the frame, so the
        // object vanishes immediately.
        obj.SetActive(false);
        Destroy(obj);
    }
    
    private void ClearChilds(Transform parent)
    {
        // Children are copied into a list first and then destroyed, so the destroy loop does not
        // depend on the parent's child indices.
        List<Transform> children = new List<Transform>();
        for (var i = 0; i < parent.childCount; i++)
        {
            children.Add(parent.GetChild(i));
        }
        foreach (Transform t in children)
        {
            DestroyObject(t.gameObject);
        }
    }

    private Vector2 GetCirclePosition(int index, float anglePerSegment, float angleOffset, float radius)
    {
        // Angle in degrees from the positive x axis, counterclockwise. Example: index 1, 30 per
        // segment, offset 15 and radius 85 give 45 degrees and about (60.1, 60.1).
        float a = index * anglePerSegment + angleOffset;
        float ar = Mathf.Deg2Rad * a;
        float x = Mathf.Cos(ar) * radius;
        float y = Mathf.Sin(ar) * radius;
        return new Vector2(x, y);
    }

    public void CreateRewards(IEnumerable<QuestReward> rewards)
    {
        ClearChilds(holderSegments);
        ClearChilds(holderCenterReward);
        // The center slot is rebuilt with an empty reward each time the wheel is populated.
        CreateCenterReward();

        List<QuestReward> rewardsList = rewards.ToList();
        Rewards = rewardsList;
        // Integer division: 12 rewards give 30 degrees per segment and a 15 degree offset, while 7
        // rewards give 51. An empty sequence makes this division throw.
        float anglePerSegment = 360/rewardsList.Count;
        // parts, which are without lamps
        float angleOffset = anglePerSegment / 2f;
        for (var i = 0; i < rewardsList.Count; i++)
        {
            var angle = i * anglePerSegment + angleOffset;
            var pos = GetCirclePosition(i, anglePerSegment, angleOffset, RewardsRadius);
            PlaceRewardAt(rewardsList[i], pos, angle, holderSegments, true);
        }
    }

    private void CreateCenterReward()
    {
        CenterReward = new QuestReward();
        centerRewardPanel = PlaceRewardAt(CenterReward, Vector2.zero, 0f, holderCenterReward, false);
        centerRewardJumping = centerRewardPanel.gameObject.AddComponent<JumpingAnimation>();
        centerRewardJumping.enabled = false;
    }

    private RewardPanel PlaceRewardAt(QuestReward reward, Vector2 pos, float angle, RectTransform parent, bool needLight)
    {
        // Only wheel rewards get a light image behind them; the center reward passes false.
        if (needLight)
        {
            Image rouletteRewardLight = Instantiate(assetScriptable.PrefabRouletteRewardLight, parent, false);
            rouletteRewardLight.rectTransform.anchoredPosition = pos;
        }
        RewardPanel rewardPanel = Instantiate(assetScriptable.PrefabRewardPanel, parent, false);
        RectTransform rt = (RectTransform)rewardPanel.transform;
        // Anchors and pivot are centered so anchoredPosition is measured from the middle of the
        // holder, matching the circle coordinates.
        Vector2 anchorPoint = new Vector2(0.5f, 0.5f);
        rt.anchorMin = anchorPoint;
        rt.anchorMax = anchorPoint;
        rt.pivot = anchorPoint;
        rt.anchoredPosition = pos;
        rewardPanel.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        rewardPanel.Set(reward, false);
        return rewardPanel;
    }

    public void CreateLamps()
    {
        ClearChilds(holderSegmentLamps);
        SegmentsLamps = new List<RouletteLamp>();
        for (int i = 0; i < SegmentsCount; i++)
        {
            RouletteLamp lamp = Instantiate(assetScriptable.PrefabRouletteSegmentLamp, holderSegmentLamps, false);
            // Dividers are rotated rather than positioned: lamp i gets i*30 + 15 + 1 degrees, so
            // lamp 0 sits at 16 and lamp 11 at 346.
            lamp.transform.localRotation = Quaternion.Euler(0f, 0f, i * AnglePerSegment + DefaultRotation + PictureAngleOffsetSectors);
            SegmentsLamps.Add(lamp);
            lamp.gameObject.name = "SegmentLamp_" + i;
            lamp.Lighting = 0f;
        }

        ClearChilds(holderLamps);
        Lamps = new List<RouletteLamp>();
        // Small lamps reuse DefaultRotation as their spacing: 24 lamps 15 degrees apart, the first
        // at 7.5 degrees on radius 125.
        float anglePerSegment = DefaultRotation;

        // parts, which have lamps
        float angleOffset = anglePerSegment / 2f;

        for (var i = 0; i < CountSmallLamps; i++)
        {
            var pos = GetCirclePosition(i, anglePerSegment, angleOffset, LampsRadius);
            RouletteLamp lamp = Instantiate(assetScriptable.PrefabLamp, holderLamps, false);
            lamp.Rect.anchoredPosition = pos;
            Lamps.Add(lamp);
            lamp.gameObject.name = "Lamp_" + i;
            lamp.Lighting = 0f;
        }

        // Built only after both lamp lists are filled; OnDestroy disposes it.
        Lighting = new RouletteLightingController();
        Lighting.Init(this);
    }

    private void ClearCentralReward()
    {
        CenterReward = new QuestReward();
        centerRewardPanel.Set(CenterReward, false);
        centerRewardJumping.enabled = false;
        ReadyToClaim = false;
    }

    public void PlaceCentralReward(bool animate)
    {
        // The index comes from the fixed 12-segment layout, so with fewer rewards the upper
        // segments fall outside Rewards and throw here.
        var segment = GetCurrentSegment();
        if (segment >= Rewards.Count || segment < 0)
        {
            throw new Exception("RouletteMenu: invalid segmentId " + segment + "; rewards: " + Rewards.Count);
        }
        CenterReward = Rewards[segment];
        centerRewardPanel.Set(CenterReward, false);
        // Animated: win sound, the CentralRewardPlacedAnimation event, a money burst at double
        // scale, and the panel bouncing from 0.2 up to 1.5 over 0.5 s. Without animation the panel
        // is set straight to 1.5, so both paths end at the same size.
        if (animate)
        {
            SoundManager.Instance.PlayRouletteWin();
            CentralRewardPlacedAnimation();
            FlyingMoneyExplosion flyingMoneyExplosion = Instantiate(assetScriptable.PrefabFlyingMoneyExplosion, holderCenterReward, false);
            flyingMoneyExplosion.gameObject.SetActive(true);
            flyingMoneyExplosion.transform.localScale = new Vector3(2f, 2f, 1f);
            centerRewardPanel.transform.localScale = new Vector3(0.2f, 0.2f, 1f);
            centerRewardPanel.transform.DOScale(new Vector3(1.5f, 1.5f, 1f), 0.5f).SetEase(Ease.OutBounce);
        }
        else
        {
            centerRewardPanel.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
        }
        // The center now holds a reward that GiveCentralReward can hand out.
        centerRewardJumping.enabled = true;
        ReadyToClaim = true;
    }

    public void GiveCentralReward()
    {
        // The clone is what gets given and flown, so clearing the center afterwards, which only
        // swaps in a new empty reward, does not touch it.
        QuestReward sendReward = CenterReward.Clone();
        sendReward.Give(true);
        // When the flight ends, RouletteManager is notified through RaiseRewardFlyingComplete.
        centerRewardPanel.AnimateFlyingReward(sendReward, RaiseRewardFlyingComplete);
        ClearCentralReward();
    }

    private void RaiseRewardFlyingComplete()
    {
        RouletteManager.Instance.RaiseControllerRewardFlyingComplete();
    }

    public void GlowWinShow()
    {
        // The glow starts enlarged at 1.8 and fades in over about 0.17 s while shrinking to 0.7
        // over 0.3 s, then snaps to transparent when the shrink completes.
        glowWin.transform.localScale = new Vector3(1.8f, 1.8f, 1f);
        glowWin.DOFade(1f, GlowWinShowTime);
        glowWin.transform.DOScale(new Vector3(0.7f, 0.7f, 1f), SegmentLightAfterShowTime).SetEase(Ease.Linear).OnComplete(GlowWinHide);
    }

    private void GlowWinHide()
    {
        glowWin.SetAlpha(0);
    }

    public void ResetRotation()
    {
        SetRotation(DefaultRotation);
    }

    public void SetRotation(float r)
    {
        // The C# % keeps the sign, so a negative input is moved into [0, 360): -30 gives 330.
        SegmentsRotation = (r%360 + 360)%360;
        RenderRotation();
        RotationChanged();
    }

    public void RenderRotation()
    {
        Vector3 rot = new Vector3(0f, 0f, SegmentsRotation);
        // Only the background and the reward holder are set here; this method does not rotate the
        // lamp holders.
        segmentsBg.transform.eulerAngles = rot;
        holderSegments.transform.eulerAngles = rot;
    }

    public int GetCurrentSegment()
    {
        // Example: a rotation of 100 gives floor(260/30) = 8. A rotation of 0 gives 12, which wraps
        // to segment 0.
        return Mathf.FloorToInt((360f - SegmentsRotation)/AnglePerSegment) % SegmentsCount;
    }

    private void OnDestroy()
    {
        if (Lighting != null)
        {
            Lighting.Dispose();
            Lighting = null;
        }
    }
}
