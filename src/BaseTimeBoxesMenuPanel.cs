/*
 * Shows one timed box as a panel with a claim button and a progress bar that is created only when
 * first needed. Button clicks are re-raised as events that carry the panel itself. Init stores the
 * box info. Refresh then uses the box state to choose which widgets are visible, and finishes by
 * updating the timer. UpdateTimer fills the bar from the shared TimeBoxes singleton and does
 * nothing while the bar is absent or hidden, so callers can run it every tick in any state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BaseTimeBoxesMenuPanel : MonoBehaviour
{
    [SerializeField] private Button buttonClaim;
    [SerializeField] private TextV2 textClaim;
    [SerializeField] private Button buttonCheat;
    [SerializeField] private PrefabInstance progressBarInstance;

    /// <summary>
    /// Both events start with an empty handler, so raising them never needs a null check.
    /// </summary>
    public event Action<BaseTimeBoxesMenuPanel> ButtonClaimClicked = (a) => { };

    public event Action<BaseTimeBoxesMenuPanel> ButtonCheatClicked = (a) => { };

    protected bool Inited { get; private set; }

    public TimeBoxInfo BoxInfo { get; private set; }

    protected Button ButtonClaim
    {
        get
        {
            return this.buttonClaim;
        }
    }

    private ProgressBar BoxProgressBar { get; set; }

    protected virtual void Awake()
    {
        this.buttonClaim.onClick.AddListener(this.OnButtonClaimClicked);
        this.buttonCheat.onClick.AddListener(this.OnButtonCheatClicked);
        this.textClaim.text = LocalizationManager.Instance.Get("quest.claim");
    }

    public virtual void Init(TimeBoxInfo boxInfo)
    {
        this.BoxInfo = boxInfo;
        this.Inited = true;
    }

    /// <summary>
    /// Reads BoxInfo, so Init must have run first.
    /// </summary>
    public virtual void Refresh()
    {
        switch (this.BoxInfo.State)
        {
            case TimeBoxes.BoxState.Opening:
                this.buttonClaim.gameObject.SetActive(false);
                this.ToggleProgressBar(true);
                break;
            case TimeBoxes.BoxState.ReadyToClaim:
                this.buttonClaim.gameObject.SetActive(true);
                this.ToggleProgressBar(false);
                break;
            case TimeBoxes.BoxState.Claimed:
                this.buttonClaim.gameObject.SetActive(false);
                this.ToggleProgressBar(false);
                break;
            case TimeBoxes.BoxState.Locked:
                this.buttonClaim.gameObject.SetActive(false);
                this.ToggleProgressBar(false);
                break;
            // Any state besides the four handled above throws, so a new box state has to be added
            // here.
            default:
                throw new Exception("Unexpected timebox state: " + this.BoxInfo.State);
        }

        this.UpdateTimer();
    }

    private void ToggleProgressBar(bool active)
    {
        // The bar instance is fetched and made transparent only on its first activation and is
        // cached after that. Deactivating before that point does nothing, because there is no bar
        // to hide.
        if (active && this.BoxProgressBar == null)
        {
            this.BoxProgressBar = this.progressBarInstance.GetInstance<ProgressBar>();
            this.BoxProgressBar.IsTransparentBackground = true;
        }

        if (this.BoxProgressBar != null)
        {
            this.BoxProgressBar.gameObject.SetActive(active);
        }
    }

    protected virtual void OnButtonClaimClicked()
    {
        this.ButtonClaimClicked(this);
    }

    private void OnButtonCheatClicked()
    {
        this.ButtonCheatClicked(this);
    }

    public virtual void AnimateFlyingReward(QuestReward reward)
    {
    }

    public void UpdateTimer()
    {
        // In every state except Opening the bar is missing or inactive, so the timer only updates
        // while a box is opening.
        if (this.BoxProgressBar == null || !this.BoxProgressBar.gameObject.activeSelf)
        {
            return;
        }

        TimeSpan timeLeft = TimeBoxes.Instance.TimeUntilClaim;
        // Progress is the fraction of the opening time already elapsed. For example, with
        // DurationOpen at 60 minutes and 15 minutes left, the value is 1 - 15/60 = 0.75.
        float progress = 1f - (float)timeLeft.Ticks / (float)TimeBoxes.Instance.DurationOpen.Ticks;
        this.BoxProgressBar.Progress = progress;
        this.BoxProgressBar.Text = TimeUtils.GetDurationText(timeLeft, 2);
    }
}
