using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Lever position is normalised: 1 is fully up, 0 is fully down and snapped. The ball is drawn
/// between BallMinAnchoredY and BallMaxAnchoredY.
/// </summary>
public class RouletteLever : MonoBehaviour
{
	public event Action LeverStateChanged = () => { };
	public event Action LeverSnappedManual = () => { }; // used for snapping only by user
	public event Action DisabledPositionReached = () => { };

	const float BallMaxAnchoredY = 57.0f;
	const float BallMinAnchoredY = -98.0f;

	public bool Snapped { get; private set; }

	// When mouse reaches AutoMovePosition,
	// lever gose down using autopilot, and we don't care about user input.
	const float AutoMovePosition = 0.15f;

	// on disabled mode we snap the lever to the DisabledStopPosition
	// to prevent revealing rewards.
	const float DisabledStopPosition = 0.92f;

	[SerializeField] Image leverBall;
	[SerializeField] Image leverBallShadow;
	[SerializeField] Image leverRod;
	[SerializeField] PointerEvents leverPointerEvents;

	float leverRelativePosition;
	Vector2 mousePosition;
	float mouseDeltaPx;
	bool pointerDown;
	bool autoMoveDownMode;

	// roulette can be limited from from outside.
	System.Func<bool> playerControllAvailable;

	// Used for signaling about reaching limited lever position
	// ONLY ONCE per pointer down-up.
	bool wasDisabledPositionReached;

	int previousZone; // Used to play sound when position zone has changed


	void Awake()
	{
		leverPointerEvents.PointerDown.AddListener(OnLeverPointerDown);
		leverPointerEvents.PointerUp.AddListener(OnLeverPointerUp);

		// Set lever position to up without the lever materialse animation.
		SetLeverRelativePos(1, true);
	}

	// Can't put this function to .ctor, because RouletteLever instance
	// is created at window creation, but
	// we need this object at Start, at window opening or later.
	// Awake executes to early.
	public void Init(Func<bool> playerControllAvailable)
    {
		this.playerControllAvailable = playerControllAvailable;
	}

	void Update()
	{
		// Mouse movement is converted from screen pixels to HUD units so drag speed matches the
		// drawn ball. It is sampled every frame, even while snapped, so the first delta after a
		// press carries no stale jump.
		mouseDeltaPx = (Input.mousePosition.y - mousePosition.y) / ScreenUtils.GetZoomForHUD();
		mousePosition = Input.mousePosition;

		if (!Game.IsProduction && Application.platform == RuntimePlatform.WindowsEditor)
		{
			if (Input.GetKey(KeyCode.R))
				UnSnapLever();
		}

		// While snapped, only an unsnap can move the lever again; the position stays at 0.
		if (Snapped)
			return;

		if (autoMoveDownMode)
		{
			AutoMoveDown();
			return;
		}

		if (pointerDown)
			MoveLeverByPlayer();
		else
			AutoMoveLeverUp();
	}

	void AutoMoveDown()
	{
		// lever down
		float autoMoveStep = AutoMoveSpeed * Time.deltaTime;

		// Auto-down moves 8 units per second in normalised space, so from 0.15 it reaches 0 in
		// about 0.02 s.
		float resultY = leverRelativePosition - autoMoveStep;
		if (resultY <= 0)
		{
			SnapLever();
			// LeverSnappedManual fires only on this path, not when SnapLever is called from code.
			LeverSnappedManual();

			if (SoundManager.Instance != null)
				SoundManager.Instance.PlayRouletteStart();
			return;
		}

		SetLeverRelativePos(resultY);
	}

	float ApplyLeverResistance(float mouseDelta)
	{
		// Resistance goes from 1.0 at the top to 0.5 at the bottom. At position 0.4 the factor is
		// 0.7, so a 10-unit drag moves the ball 7.
		float resistance = Mathf.Lerp(1.0f, 0.5f, 1 - leverRelativePosition);
		return mouseDelta * resistance;
	}

	const float AutoMoveSpeed = 8f;

	void MoveLeverByPlayer()
	{
		float deltaResisted = ApplyLeverResistance(mouseDeltaPx);
		float resultY = leverBall.rectTransform.anchoredPosition.y + deltaResisted;
		float resultPosition = Mathf.InverseLerp(BallMinAnchoredY, BallMaxAnchoredY, resultY);
		// When control is blocked, the lever cannot go below 0.92. DisabledPositionReached fires
		// once per press.
		if (!playerControllAvailable() && DisabledStopPosition > resultPosition)
		{
			if (!wasDisabledPositionReached)
            {
				DisabledPositionReached();
				wasDisabledPositionReached = true;
			}
			resultPosition = DisabledStopPosition; // lock lever
		}
		else if (resultPosition <= AutoMovePosition)
			autoMoveDownMode = true;

		SetLeverRelativePos(resultPosition);
	}

	public void SnapLever()
	{
		if (Snapped)
			return;

		Snapped = true;
		SetLeverRelativePos(0);

		LeverStateChanged();
	}

	public void UnSnapLever()
	{
		if (!Snapped)
			return;

		Snapped = false;
		autoMoveDownMode = false;

		LeverStateChanged();
	}

	const float AutoMoveUpSpeed = 4f;

	void AutoMoveLeverUp()
	{
		float autoMoveStep = AutoMoveUpSpeed * Time.deltaTime;
		float resultPos = leverRelativePosition + autoMoveStep;
		if (resultPos > 1)
			resultPos = 1;

		if (resultPos != leverRelativePosition)
			SetLeverRelativePos(resultPos);
	}

	void OnLeverPointerUp(PointerEventData args)
	{
		CancelPlayerControl();
	}

	void OnLeverPointerDown(PointerEventData args)
	{
		pointerDown = true;
		wasDisabledPositionReached = false;
	}

	void CancelPlayerControl()
	{
		pointerDown = false;
	}


	/// <summary>
	/// The sound zones are 0.2 wide. The 0.01 bias puts exactly 0.2 into zone 1, not 0 (0.21/0.2
	/// floors to 1). A click plays on each zone change.
	/// </summary>
	public void SetLeverRelativePos(float r, bool denySound = false)
    {
		if (!denySound)
        {
			int currentZone = Mathf.FloorToInt((r + 0.01f) / 0.2f);
			if (currentZone != previousZone)
            {
				if (SoundManager.Instance != null)
					SoundManager.Instance.PlayRouletteLeverClick();

				previousZone = currentZone;
            }
        }
		this.leverRelativePosition = r;
		RenderLever();
	}

	void RenderLever()
	{
		// Increase rod size on lower ball position
		float rodHeight = Mathf.Lerp(-1, 1, leverRelativePosition);
		leverRod.transform.localScale = new UnityEngine.Vector3(1, rodHeight, 1);

		// Render lever ball and ball shadow vertically
		float ballY = Mathf.Lerp(BallMinAnchoredY, BallMaxAnchoredY, leverRelativePosition);
		leverBall.transform.SetLocalY(ballY);

		float shadowOffsetY = -12;
		leverBallShadow.transform.SetLocalY(ballY + shadowOffsetY);
	}
}
