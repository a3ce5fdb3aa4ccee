/*
 * Drives a standalone waiting indicator. While enabled, it listens to WeeklyEventManager's start
 * and stop events, showing the fadeFg overlay with the Green animation or hiding it and returning
 * to Idle.
 */
using UnityEngine;
using UnityEngine.UI;

internal class WeeklyEventWaitingIndicatorController : MonoBehaviour {
    [SerializeField] private Animator animator;
    [SerializeField] private RawImage fadeFg;

    private int animGreen;
    private int animIdle;

    /// <summary>
    /// State hashes are computed once so Play does not hash the names again.
    /// </summary>
    private void Awake() {
        animGreen = Animator.StringToHash("Green");
        animIdle = Animator.StringToHash("Idle");
    }

    private void OnEnable() {
        WeeklyEventManager.Instance.StartWaitingIndicator += Instance_StartWaitingIndicator;
        WeeklyEventManager.Instance.StopWaitingIndicator += Instance_StopWaitingIndicator;
    }

    private void Instance_StopWaitingIndicator() {
        fadeFg.gameObject.SetActive(false);
        animator.Play(animIdle);
    }

    private void Instance_StartWaitingIndicator() {
        fadeFg.gameObject.SetActive(true);
        animator.Play(animGreen);
    }

    private void OnDisable() {
        WeeklyEventManager.Instance.StartWaitingIndicator -= Instance_StartWaitingIndicator;
        WeeklyEventManager.Instance.StopWaitingIndicator -= Instance_StopWaitingIndicator;
    }
}
