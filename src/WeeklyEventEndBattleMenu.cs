/*
 * Plays the weekly event's end-of-battle results screen and sends this battle's kill count to the
 * server, then offers Retry or OK depending on the answer. Show resets the state, sends the first
 * request and starts the intro coroutine. The server's answer comes back through
 * WeeklyEventManager events that set flags. For each send, CoShowButton waits until the intro has
 * finished and an answer flag is set. It then shows OK on success or once the sends exceed the
 * limit, and Retry otherwise.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WeeklyEventEndBattleMenu : CommonMenu
{
    private const float CommonAnimationDuration = 0.6f;
    /// <summary>
    /// Each pause is longer than the 0.6 s animation, so each step finishes before the next one
    /// starts.
    /// </summary>
    private const float CommonAnimationPauseDuration = 0.8f;
    private const int TriesToSendPostRequest = 3;
    private const float SingleNumberAnimationDuration = 0.4f;

    [SerializeField]
    private TextV2 nickText;

    [SerializeField]
    private TextV2 bestText;

    [SerializeField]
    private Button buttonOk;

    [SerializeField]
    private Button retryButton;

    [SerializeField]
    private TextV2 buttonOkText;

    [SerializeField]
    private TextV2 bestPlace;

    [SerializeField]
    private CanvasGroup panel;

    [SerializeField]
    private RectTransform content;

    [SerializeField]
    private CanvasGroup headImage;

    [SerializeField]
    private Image fade;

    [SerializeField]
    private CanvasGroup buttonGroup;

    [SerializeField]
    private TextV2 retryButtonText;

    [SerializeField]
    private Animator requestIndicator;

    [SerializeField]
    private TextV2 missionNameText;

    [SerializeField]
    private TextV2 resultText;

    [SerializeField]
    private Image bestIcon;

    [SerializeField]
    private TextV2 attemptCompletedText;

    /// <summary>
    /// These three flags are the gates that CoShowButton polls. The request flags are set by the
    /// manager's events, and the animation flag is set at the end of CoAnimations.
    /// </summary>
    private bool canShowRetryButtonFromRequest;
    private bool canShowOkButtonFromRequest;
    private bool canShowButtonsFromAnimationTime;
    /// <summary>
    /// Counts the sends made since Show, the first one included, and is compared with
    /// TriesToSendPostRequest.
    /// </summary>
    private int postRequestsSended;
    private int animGreen;
    private int animIdle;
    private ShakeAnimation shakeAnim = new ShakeAnimation();

    protected override void Awake()
    {
        base.Awake();

        buttonOk.onClick.AddListener(OnOkButtonClicked);
        retryButton.onClick.AddListener(OnRetryButtonClicked);

        buttonOkText.text = LocalizationManager.Instance.Get("gui.btn.ok");
        bestPlace.text = LocalizationManager.Instance.Get("weeklyevent.menu.best");
        retryButtonText.text = LocalizationManager.Instance.Get("gui.btn.retry");
        missionNameText.text = LocalizationManager.Instance.Get("weeklyevent.menu.wallMart");
        resultText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.result");
        attemptCompletedText.text = LocalizationManager.Instance.Get("weeklyevent.endBattleMenu.attemptCompleted");

        // The state hashes are computed once and reused by every Animator.Play call.
        animGreen = Animator.StringToHash("Green");
        animIdle = Animator.StringToHash("Idle");

        WeeklyEventManager.Instance.StartWaitingIndicator += WeeklyEventManager_StartWaitingIndicator;
        WeeklyEventManager.Instance.ResultsSuccessfullySended += WeeklyEventManager_ResultsSuccessfullySended;
        WeeklyEventManager.Instance.ResultsSendFail += WeeklyEventManager_ResultsSendFail;
    }

    private void WeeklyEventManager_StartWaitingIndicator()
    {
        requestIndicator.Play(animGreen);
    }

    private void OnDestroy()
    {
        WeeklyEventManager.Instance.StartWaitingIndicator -= WeeklyEventManager_StartWaitingIndicator;
        WeeklyEventManager.Instance.ResultsSuccessfullySended -= WeeklyEventManager_ResultsSuccessfullySended;
        WeeklyEventManager.Instance.ResultsSendFail -= WeeklyEventManager_ResultsSendFail;
    }

    private void WeeklyEventManager_ResultsSendFail()
    {
        canShowRetryButtonFromRequest = true;
        requestIndicator.Play(animIdle);
    }

    private void WeeklyEventManager_ResultsSuccessfullySended()
    {
        canShowOkButtonFromRequest = true;
        requestIndicator.Play(animIdle);
    }

    private void OnOkButtonClicked()
    {
        // The leaderboard request is set before leaving the battle, so it is in place when the
        // exit runs.
        WeeklyEventManager.Instance.NeedShowLeaderboardMenu = true;
        GameController.Instance.ExitFromBattle(false, true, null);
    }

    private void OnRetryButtonClicked()
    {
        SendPost();
    }

    private void SendPost()
    {
        DeactivateButtons();
        // The counter is raised before the wait starts. Show's send makes it 1, and three failed
        // retries bring it to 4, which exceeds 3, so after the fourth failed send OK appears in
        // place of Retry.
        postRequestsSended++;
        StartCoroutine(CoShowButton());
        WeeklyEventManager.Instance.SendEventBattleResults(MenuManager.Instance.ZombiesCounter.ZombiesKilled);
    }

    public override void Show()
    {
        base.Show();

        string alias = WeeklyEventManager.Instance.OnStartEventBattleLocalPlayerAlias;
        nickText.text = string.IsNullOrEmpty(alias) ? "???" : alias;

        // A new showing waits for its own animation and answers, and counts its sends anew.
        canShowButtonsFromAnimationTime = false;
        canShowRetryButtonFromRequest = false;
        canShowOkButtonFromRequest = false;
        postRequestsSended = 0;

        // SendPost already hides both buttons, and HideElements then hides the panel, logo and
        // best icon until the intro reveals them.
        SendPost();
        HideElements();

        StartCoroutine(CoAnimations());
    }

    private void HideElements()
    {
        panel.alpha = 0;
        buttonOk.gameObject.SetActive(false);
        retryButton.gameObject.SetActive(false);
        headImage.gameObject.SetActive(false);
        bestIcon.gameObject.SetActive(false);
    }

    private IEnumerator CoAnimations()
    {
        fade.color = new Color(0, 0, 0, 0);
        fade.DOFade(0.7f, CommonAnimationDuration);
        yield return new WaitForSeconds(CommonAnimationPauseDuration);

        AnimateLogo();

        yield return new WaitForSeconds(CommonAnimationPauseDuration);

        panel.gameObject.SetActive(true);
        panel.DOFade(1, CommonAnimationDuration);
        yield return new WaitForSeconds(CommonAnimationPauseDuration);

        // A missing stored best counts as 0. With a stored best of 12 and 15 kills, best is 15 and
        // the icon shows. With 10 kills, best stays 12 and there is no icon.
        var best = Mathf.Max(WeeklyEventManager.Instance.StartMe.Best ?? 0, MenuManager.Instance.ZombiesCounter.ZombiesKilled);

        if (MenuManager.Instance.ZombiesCounter.ZombiesKilled > (WeeklyEventManager.Instance.StartMe.Best ?? 0))
        {
            bestIcon.gameObject.SetActive(true);
        }

        if (best > 0)
        {
            PlayRewardMenuCountingSound(best);
            // The tween counts from the number currently in bestText up to best, so that text must
            // hold an integer. When best is 0, this step and its pause are skipped.
            DOTween.To(() => Convert.ToInt32(bestText.text), x => bestText.text = x.ToString(), best, CommonAnimationDuration);
            yield return new WaitForSeconds(CommonAnimationPauseDuration);
        }

        // This opens the animation gate. A send made before this point keeps waiting in
        // CoShowButton even if the server has already answered.
        canShowButtonsFromAnimationTime = true;

        buttonGroup.alpha = 0;
        buttonGroup.DOFade(1, CommonAnimationDuration);
    }

    private void PlayRewardMenuCountingSound(int amount)
    {
        // The ticks are capped at five. A best of 3 gives 3 ticks spaced 0.4/3 s apart, and a best
        // of 15 gives 5 ticks spaced 0.08 s apart, so the counting sound lasts about 0.4 s either
        // way.
        Game.Instance.StartCoroutine(CoPlayRewardMenuCounting(amount > 4 ? 5 : amount));
    }

    private IEnumerator CoPlayRewardMenuCounting(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            SoundManager.Instance.PlayRewardMenuCounting();
            yield return new WaitForSeconds(SingleNumberAnimationDuration / count);
        }
    }

    private IEnumerator CoShowButton()
    {
        // Because && binds tighter than ||, the loop keeps waiting while the intro is unfinished
        // or while neither answer has arrived.
        while (!canShowButtonsFromAnimationTime ||
               !canShowRetryButtonFromRequest &&
               !canShowOkButtonFromRequest)
        {
            yield return null;
        }

        // The used answer flag is cleared, so the next CoShowButton started by a retry waits for a
        // fresh answer.
        if (canShowOkButtonFromRequest || postRequestsSended > TriesToSendPostRequest)
        {
            buttonOk.gameObject.SetActive(true);
            retryButton.gameObject.SetActive(false);
            canShowOkButtonFromRequest = false;
        }
        else
        {
            retryButton.gameObject.SetActive(true);
            buttonOk.gameObject.SetActive(false);
            canShowRetryButtonFromRequest = false;
        }
    }

    private void DeactivateButtons()
    {
        buttonOk.gameObject.SetActive(false);
        retryButton.gameObject.SetActive(false);
    }

    private void AnimateLogo()
    {
        headImage.gameObject.SetActive(true);
        headImage.transform.localScale = new Vector3(6f, 6f, 1);
        // The logo shrinks from scale 6 to 0.8 in 0.2 s, then settles to 1 in 0.1 s. The callback
        // at 0.2 s fires as the shrink lands and shakes the content and the camera.
        DOTween.Sequence().Append(headImage.transform.DOScale(new Vector3(0.8f, 0.8f, 1), 0.2f).SetEase(Ease.OutSine))
            .Append(headImage.transform.DOScale(new Vector3(1, 1, 1), 0.1f).SetEase(Ease.Linear))
            .InsertCallback(0.2f, () =>
                {
                    shakeAnim.Shake(content, content.localPosition, 1);
                    GameController.Instance.CameraController.ShakeOnBulletShot();
                });
    }
}
