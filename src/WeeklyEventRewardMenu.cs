/*
 * Shows the weekly-event reward popup. Init picks the reward for a leaderboard position. Show
 * fills the reward panel, hides the decorative parts and reveals them in a timed sequence. The OK
 * button grants the reward, plays its flying animation, tells the manager it was claimed and
 * closes the menu. Hide fades the content out, and only then deactivates the object and reports
 * that the hide has finished.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using EhQuests.Quests.Rewards;
using EF.UI;
using EhQuests.Quests;

public class WeeklyEventRewardMenu : CommonMenu
{
    [SerializeField]
    private PrefabInstance rewardPanelInstance;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private TextV2 killedZombiesText;

    [SerializeField]
    private TextV2 eventCompletedText;

    [SerializeField]
    private TextV2 congratulationsText;

    [SerializeField]
    private TextV2 yourRewardText;

    [SerializeField]
    private TextV2 buttonOkText;

    [SerializeField]
    private CanvasGroup fade;

    [SerializeField]
    private Image star;

    [SerializeField]
    private RectTransform divIcon;

    [SerializeField]
    private RectTransform divPanel;

    [SerializeField]
    private CanvasGroup mainContent;

    [SerializeField]
    private RectTransform rewardPanelPlace;

    private QuestReward rewardForEvent;
    private RewardPanel rewardPanel;

    /// <summary>
    /// The kill count is formatted into the localized text only here, using GlobalKills at that
    /// moment.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        buttonOk.onClick.AddListener(OnButtonOkClicked);
        rewardPanel = rewardPanelInstance.GetInstance<RewardPanel>();
        killedZombiesText.text = string.Format(LocalizationManager.Instance.Get("weeklyevent.RewardMenu.weKilledZombiesText"), NumberUtils.GetGroupSeparatedNumber(WeeklyEventManager.Instance.GlobalKills));
        eventCompletedText.text = LocalizationManager.Instance.Get("weeklyevent.RewardMenu.eventCompleted");
        congratulationsText.text = LocalizationManager.Instance.Get("gui.menu.gainrank.congratulations");
        yourRewardText.text = string.Format("{0}:", LocalizationManager.Instance.Get("weeklyevent.RewardMenu.yourReward"));
        buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
    }

    /// <summary>
    /// Give runs before the flight animation and the claimed notice. rewardForEvent is whatever
    /// Init set, and it stays null if Init was never called.
    /// </summary>
    private void OnButtonOkClicked()
    {
        rewardForEvent.Give(true);
        rewardPanel.AnimateFlyingReward(rewardForEvent, null, false);
        WeeklyEventManager.Instance.WeeklyEventRewardClaimed();
        RaiseMenuClosed();
    }

    /// <summary>
    /// Elements are hidden first so the coroutine can reveal them from a blank state each time the
    /// menu is shown.
    /// </summary>
    public override void Show()
    {
        base.Show();
        rewardPanel.Set(rewardForEvent, true, false);
        HideElements();
        StartCoroutine(CoAnimations());
    }

    public void Init(int position)
    {
        rewardForEvent = WeeklyEventManager.EventRewards.GetReward(position);
    }

    /// <summary>
    /// High fps is pushed for the fade and popped in OnKill, which DOTween also calls when a tween
    /// finishes and is auto-killed.
    /// </summary>
    public override void Hide()
    {
        base.Hide();

        FpsManager.Instance.PushHighFps(GetType().Name + "_Hide");

        mainContent.alpha = 1;

        // mainContent is reset to full alpha first, so the fade runs from 1 to 0 over ShowTime.
        mainContent.DOFade(0, ShowTime).OnComplete(() =>
        {
            gameObject.SetActive(false);
            RaiseHideFinished();
        }).OnKill(() =>
        {
            FpsManager.Instance.PopFps(GetType().Name + "_Hide");
        });

        fade.DOFade(0, 0.1f);
    }

    private void HideElements()
    {
        star.gameObject.SetActive(false);
        fade.alpha = 0;
        divIcon.gameObject.SetActive(false);
        killedZombiesText.gameObject.SetActive(false);
        eventCompletedText.gameObject.SetActive(false);
        congratulationsText.gameObject.SetActive(false);
        divPanel.gameObject.SetActive(false);
        buttonOk.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reveal timeline: the backdrop fades to 0.7 alpha, the star pops from scale 2 to 0.5 to 1
    /// over 0.2 s, then the divider, the texts, the panel and finally the OK button appear at 0.5 s
    /// steps, about 1.8 s in all. Each star tween has its own fps sender name so the two push and
    /// pop pairs stay separate.
    /// </summary>
    private IEnumerator CoAnimations()
    {
        fade.DOFade(0.7f, 0.1f);
        yield return new WaitForSeconds(0.1f);

        star.gameObject.SetActive(true);
        star.rectTransform.localScale = new Vector3(2, 2, 1);
        var showSender = GetType().Name + "_EventStarShow";
        FpsManager.Instance.PushHighFps(showSender);
        star.rectTransform.DOScale(new Vector3(0.5f, 0.5f, 1), 0.1f).OnKill(() => FpsManager.Instance.PopFps(showSender));
        yield return new WaitForSeconds(0.1f);
        var normalizeSender = GetType().Name + "_EventStarNormalizeScale";
        FpsManager.Instance.PushHighFps(normalizeSender);
        star.rectTransform.DOScale(new Vector3(1, 1, 1), 0.1f).OnKill(() => FpsManager.Instance.PopFps(normalizeSender));
        yield return new WaitForSeconds(0.1f);

        divIcon.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        killedZombiesText.gameObject.SetActive(true);
        eventCompletedText.gameObject.SetActive(true);
        congratulationsText.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        divPanel.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.5f);

        buttonOk.gameObject.SetActive(true);
    }
}
