/*
 * Toggles an Animator between replaying its Main state from the start and being frozen and
 * disabled on that state's first frame.
 */
using UnityEngine;

public class BuffOpeningAnim : MonoBehaviour
{
	[SerializeField]
	private Animator guyAnimator;

	private int animMain;

	private bool isPlaying = true;

	public bool IsPlaying
	{
		get
		{
			return isPlaying;
		}
		set
		{
			SetPlaying(value);
		}
	}

	private void Awake()
	{
		animMain = Animator.StringToHash("Main");
	}

	private void SetPlaying(bool value)
	{
		if (isPlaying != value)
		{
			isPlaying = value;
			if (value)
			{
				guyAnimator.enabled = true;
				guyAnimator.Play(animMain, 0, 0f);
			}
			else
			{
				guyAnimator.Play(animMain, 0, 0f);
				// A zero-time update applies the first-frame pose before the Animator is disabled,
				// so the frozen pose is that frame.
				guyAnimator.Update(0f);
				guyAnimator.enabled = false;
			}
		}
	}
}
