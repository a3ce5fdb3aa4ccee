/*
 * Asks the player to rate the game. Awake fills the localized texts and wires three buttons, each
 * of which reports one choice to RateGame (yes, no or later) and then raises the menu-closed
 * event. Show makes the canvas fully visible at once and fades in the backdrop. Hide fades the
 * canvas out over ShowTime, then deactivates the object and raises the hide-finished event.
 */
using DG.Tweening;
using Tools;
using UnityEngine;
using UnityEngine.UI;

public class RateGameMenu : CommonMenu
{
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private RawImage fadeImage;
    [SerializeField]
    private TextV2 caption1;
    [SerializeField]
    private TextV2 caption2;
    [SerializeField]
    private Button buttonRate;
    [SerializeField]
    private Button buttonSendFeedback;
    [SerializeField]
    private Button buttonClose;
    [SerializeField]
    private TextV2 textRate;
    [SerializeField]
    private TextV2 textSendFeedback;
    [SerializeField]
    private TextV2 textClose;
    
    protected override void Awake()
    {
        base.Awake();
        caption1.text = LocalizationManager.Instance.Get("gui.menu.rate.title");
        caption2.text = LocalizationManager.Instance.Get("gui.menu.rate.desc");
        buttonRate.onClick.AddListener(OnButtonRateClicked);
        buttonSendFeedback.onClick.AddListener(OnButtonSendFeedbackClicked);
        buttonClose.onClick.AddListener(OnButtonCloseClicked);

        textRate.text = LocalizationManager.Instance.Get("gui.menu.rate.rate");
        textSendFeedback.text = LocalizationManager.Instance.Get("gui.menu.rate.sendfeedback");
        textClose.text = LocalizationManager.Instance.Get("gui.menu.rate.close");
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
        // Alpha is set to 1 at once, because showing has no canvas fade of its own.
        canvasGroup.alpha = 1f;
    }

    public override void Hide()
    {
        base.Hide();
        canvasGroup.alpha = 1f;
        // Deactivation and the hide-finished event wait for the fade to complete.
        canvasGroup.DOFade(0f, ShowTime).OnComplete(delegate
            {
                gameObject.SetActive(false);
                RaiseHideFinished();
            });
        HideFade();
    }

    private void OnButtonRateClicked()
    {
        RateGame.Instance.RateYes();
        RaiseMenuClosed();
    }

    private void OnButtonSendFeedbackClicked()
    {
        // The feedback button is the one that records a no answer.
        RateGame.Instance.RateNo();
        RaiseMenuClosed();
    }

    private void OnButtonCloseClicked()
    {
        RateGame.Instance.RateLater();
        RaiseMenuClosed();
    }
}
