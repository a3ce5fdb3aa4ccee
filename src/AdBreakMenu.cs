/*
 * Fades in a localized ad-break notice, shows an ad half a second later while fading the text out,
 * and raises MenuClosed when the ad manager reports the ad finished.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
public class AdBreakMenu : MonoBehaviour
{

	[SerializeField] private TextV2 text;

	/// <summary>
	/// The empty default handler lets MenuClosed be invoked without a null check.
	/// </summary>
	public event System.Action MenuClosed = () => { };

	static Action bit;

	private void Awake()
	{
		text.text = LocalizationManager.Instance.Get("gui.menu.AdBreak.text");
	}

	private void OnEnable()
	{
		AdBreakManager.Instance.AdFinished += OnAdFinished;
	}

	private void OnDisable()
	{
		AdBreakManager.Instance.AdFinished -= OnAdFinished;
	}

	public void ShowMenu()
	{
		text.SetAlpha(0f);
		text.DOFade(1f, 0.5f).OnComplete(ShowAd);
	}

	private void ShowAd()
	{
		StartCoroutine(CoShowAd());
	}

	private IEnumerator CoShowAd()
	{
		// A realtime wait ignores Time.timeScale, so it still elapses when the game is paused.
		yield return new WaitForSecondsRealtime(0.5f);
		AdBreakManager.Instance.ShowAd();
		text.DOFade(0f, 0.5f);
	}

	private void OnAdFinished()
	{
		MenuClosed();
	}
}
