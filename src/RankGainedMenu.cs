/*
 * Presents the reward for the rank level held in RankStorage. Show fades in the backdrop and
 * starts a coroutine that fills the texts and the reward panel, spawns a panel for each unit
 * unlocked at that level, then reveals the star, rank, texts, panels and OK button in a timed
 * sequence. The OK button takes and gives the reward cached at show time, then closes the menu.
 * The reward panel's info toggle opens a PutItemMenu beside it, and closing that menu unchecks the
 * toggle.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Tools;
using UnityEngine;
using UnityEngine.UI;

public class RankGainedMenu : CommonMenu
{
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private RawImage fadeImage;
    [SerializeField]
    private Image star;
    [SerializeField]
    private Button buttonOk;
    [SerializeField]
    private GameObject rank;
    [SerializeField]
    private GameObject rankMask;
    [SerializeField]
    private GameObject textAndRewardsGroup;
    [SerializeField]
    private TextV2 desc;
    [SerializeField]
    private TextV2 rankNumber;
    [SerializeField]
    private TextV2 newRank;
    [SerializeField]
    private TextV2 congratulations;
    [SerializeField]
    private VerticalLayoutGroup panels;
    [SerializeField]
    private TextV2 reward;
    [SerializeField]
    private PrefabInstance rewardPanelInstance;
    [SerializeField]
    private RectTransform panelNewUnits;
    [SerializeField]
    private TextV2 textNewUnits;
    [SerializeField]
    private NewUnitPanel prefabNewUnitPanel;
    [SerializeField]
    private HorizontalLayoutGroup scrollContentNewUnits;
    [SerializeField]
    private TextV2 buttonOkText;

    /// <summary>
    /// Cached in CoShow so the info menu and the OK button work on the reward that was displayed.
    /// </summary>
    private QuestReward questReward;
    private RewardPanel rewardPanel;

    private void Start()
    {
        buttonOk.onClick.AddListener(OnButtonOkClicked);
        newRank.text = LocalizationManager.Instance.Get("gui.menu.gainrank.newRank");
        congratulations.text = LocalizationManager.Instance.Get("gui.menu.gainrank.congratulations");
        reward.text = LocalizationManager.Instance.Get("quest.reward");
        textNewUnits.text = LocalizationManager.Instance.Get("gui.menu.gainrank.newunits");
        buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
    }

    public override void ShowFade()
    {
        if (fadeImage != null)
        {
            fadeImage.DOFade(0.6f, 0.1f);
        }
    }

    public override void HideFade()
    {
        if (fadeImage != null)
        {
            fadeImage.DOFade(0f, 0.1f);
        }
    }

    public override void Show()
    {
        base.Show();
        ShowFade();
        StartCoroutine(CoShow());
    }

    public override void Hide()
    {
        base.Hide();

        // Raises the frame rate for the fade; the matching pop is in OnKill, which DOTween calls
        // when the tween completes or is killed, so the request is released either way.
        FpsManager.Instance.PushHighFps(GetType().Name + "_Hide");

        // Alpha is reset first so the fade starts from fully visible.
        canvasGroup.alpha = 1f;
        canvasGroup.DOFade(0f, ShowTime).OnComplete(delegate
            {
                gameObject.SetActive(false);

                RaiseHideFinished();
            })
            .OnKill(delegate { FpsManager.Instance.PopFps(GetType().Name + "_Hide"); });
        HideFade();
    }

    private IEnumerator CoShow()
    {
        SoundManager.Instance.GainRankOrUnit();
        desc.text = string.Format(LocalizationManager.Instance.Get("gui.menu.gainrank.desc"), RankStorage.Instance.LevelToTakeReward);
        rankNumber.text = RankStorage.Instance.LevelToTakeReward.ToString();
        // Every animated piece is hidden first so each show replays the reveal from an empty
        // panel.
        star.gameObject.SetActive(false);
        rank.SetActive(false);
        rankMask.SetActive(false);
        textAndRewardsGroup.SetActive(false);
        panels.gameObject.SetActive(false);
        buttonOk.gameObject.SetActive(false);
        questReward = RankStorage.Instance.Reward;
        // The handler is attached only when the panel is first fetched, so repeated shows do not
        // subscribe it twice.
        if (rewardPanel == null)
        {
            rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
            rewardPanel.ToggleInfoClicked += OnRewardPanelToggleInfoClicked;
        }
        rewardPanel.Set(questReward, true);

        // Removes the unit panels from a previous show. Destroy is deferred to the end of the
        // frame, so childCount stays fixed and indexing by i reaches every child.
        for (var i = 0; i < scrollContentNewUnits.transform.childCount; i++)
        {
            Destroy(scrollContentNewUnits.transform.GetChild(i).gameObject);
        }
        bool anyUnitsToHire = false;
        int levelToTakeReward = RankStorage.Instance.LevelToTakeReward;
        IEnumerable<CreatureTemplate.CreatureType> units = UnitsManager.Instance.GetUnitsUnlockedAtPlayerRank(levelToTakeReward);
        foreach (CreatureTemplate.CreatureType unit in units)
        {
            anyUnitsToHire = true;
            var newUnitPanel = Instantiate(prefabNewUnitPanel, scrollContentNewUnits.transform, false);
            newUnitPanel.Init(unit);
        }
        panelNewUnits.gameObject.SetActive(anyUnitsToHire);
        // Index 0 when any unit panel was created, 1 when none were.
        buttonOk.GetComponent<PositionChanger>().PositionIndex = anyUnitsToHire ? 0 : 1;

        canvasGroup.alpha = 1f;
        // Reveal timeline from this point: star at 0.1 s (scale 2 down to 0.5, then back to 1),
        // rank at 0.3 s with the mask shown for 0.1 s, texts at 0.8 s, reward panels at 1.3 s and
        // the OK button last at 1.8 s.
        yield return new WaitForSeconds(0.1f);
        star.gameObject.SetActive(true);
        star.rectTransform.localScale = new Vector3(2f, 2f, 1f);
        // Each tween pushes under its own sender name and pops it in OnKill, keeping the two
        // high-FPS requests separate.
        string sender = GetType().Name + "_StarShow";
        FpsManager.Instance.PushHighFps(sender);
        star.rectTransform.DOScale(new Vector3(0.5f, 0.5f, 1f), 0.1f).OnKill(() => FpsManager.Instance.PopFps(sender));

        yield return new WaitForSeconds(0.1f);
        string sender2 = GetType().Name + "_StarNormalizeScale";
        FpsManager.Instance.PushHighFps(sender2);
        
        star.rectTransform.DOScale(new Vector3(1f, 1f, 1f), 0.1f).OnKill(() => FpsManager.Instance.PopFps(sender2));

        yield return new WaitForSeconds(0.1f);
        rank.SetActive(true);
        rankMask.SetActive(true);
        yield return new WaitForSeconds(0.1f);
        rankMask.SetActive(false);
        yield return new WaitForSeconds(0.4f);
        textAndRewardsGroup.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        panels.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);
        buttonOk.gameObject.SetActive(true);
    }

    private void OnRewardPanelToggleInfoClicked(Toggle toggle)
    {
        MenuManager.Instance.Present<PutItemMenu>(m =>
        {
            RectTransform rt = (RectTransform) toggle.transform;
            // The toggle's position is converted into the menu's local space and moved right by
            // half the toggle's width.
            Vector3 p = m.transform.InverseTransformPoint(toggle.transform.position) + new Vector3(rt.sizeDelta.x/2f, 0f, 0f);
            m.Init(questReward.Items, null, p, Corners.CornerType.bottom);
            m.MenuClosed += OnBoxesInfoMenuClosed;
        });
    }

    private void OnBoxesInfoMenuClosed(CommonMenu menu, CloseOptions options)
    {
        ((PutItemMenu) menu).MenuClosed -= OnBoxesInfoMenuClosed;
        rewardPanel.ToggleInfo.isOn = false;
    }

    private void OnButtonOkClicked()
    {
        // The reward is taken in RankStorage, given, then animated from the reward panel before
        // the menu reports that it is closed.
        RankStorage.Instance.TakeReward();
        questReward.Give(true);
        rewardPanel.AnimateFlyingReward(questReward, null, false);
        RaiseMenuClosed();
    }
}
